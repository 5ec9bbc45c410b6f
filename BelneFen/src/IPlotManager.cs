/*
 * Declares the contract for a disposable object that owns a set of plots and three scale lists,
 * one per EScaleType, together with the drawing surface, colors, font and paint settings they
 * share. Plots and scales are reached either through the lists or through lookup methods by name,
 * index or scale type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace BelneFen
{
	//*******************************
	/// <summary>
	/// Interface for plot managers
	/// </summary>
	//*******************************
	#region Interface Description

	public interface IPlotManager : IDisposable
	{
		//==============
        // Events
		//==============

		event ModifyPlotManagerEventHandler ModifyPlotManagerEvent;

		//==============
		// Properties
		//==============

        List<IPlot> Plots { get; set; }
        /// <summary>
        /// ScalesX, ScalesY and Scalest match EScaleType.X, Y and t, the same selector that
        /// GetScale, AddScale and RemoveScale take.
        /// </summary>
        List<IScale> ScalesX { get; set; }
        List<IScale> ScalesY { get; set; }
        List<IScale> Scalest { get; set; }
		Color Backcolor { get; set; }		// Farbe des Zeichenhintergrundgrundes
		bool Modified { get; set; }			// wurde das Zeichenfeld seit dem letzten PlotItem verändert?
        Rectangle DisplayRect { get; set; }		// Rectangle des gesamten darstellbaren Bereichs

        float DpiX { get; }
        float DpiY { get; }							 
		/// <summary>
		/// GDIbuffer is settable while GDI is get-only, so the drawing surface is exposed but not
		/// replaced through that property.
		/// </summary>
		BufferedGraphics GDIbuffer  { get; set; }	// für die Bildausgabe 
		Graphics GDI { get; }						// Referenz auf den GDI surface
        /// <summary>
        /// Type selects among the YX, Yt and Scope layouts.
        /// </summary>
        EPlotType Type { get; set; }                // YX bzw Yt oder Scopeformatierung
		float TotalTextHeightXAxis { get; }
        float TotalTextHeight_tAxis { get; }
		float TotalTextWidthYAxis { get; }
		bool AutoRefresh { get; set; }
		bool PaintingEnabled { get;set; }
		string Name { get; }
		Font ManagerFont { get; set; }
		Color ManagerColor { get; set; }			// Farbe für Zeichnen von Markern 
		PlotPad Parent { get; set; }
		int Precision { get; }
        bool IsPainting {get;}
        bool Optimize { get; set; }
        bool Watchdog { get; set; }
        int PaintTimeOut { get; set; }
        bool TimeOut { get; }
        TimeSpan ScopeSpan { get; set; }
		#endregion

		//===========
		// Methods
		//===========

		#region Interface Description

		IPlot AddPlot(String name);
		IPlot AddPlot(IPlot plot);
		IPlot AddPlot();
		IPlot GetPlot(String name);
		int GetPlotIndex(IPlot plot);
		IScale GetScale(EScaleType type,int i);
        int AddData(int index,ITupel data);
        void AddScale(EScaleType type,IPlot plot);
        void RemoveScale(EScaleType scaletype,int index);
		void RemovePlot(IPlot plot);
		/// <summary>
		/// Paint has the (object, EventArgs) shape of a standard event handler, so it can be
		/// attached directly to an event.
		/// </summary>
		void Paint(object sender,EventArgs e);
		void Refresh();
		void Reset();
		void SetMarker(Point loc);
		void DeleteMarker(Point loc);
		void UpdateDrawingRegion(System.Drawing.Graphics graphics,Rectangle r);	 
        IPlot LoadPlot(string filename);
        void SaveToFile(string filename);
		void ClearMarker();
        void CopyToClipBoard();
		void Clear();
		#endregion
	}
}
