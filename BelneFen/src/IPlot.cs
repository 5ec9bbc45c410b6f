using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
namespace BelneFen
{
	//*******************************
	/// <summary>
	/// Interface for data visualization.
	/// </summary>
	//*******************************

	public interface IPlot : IDisposable
	{
		//==============
		// Events
		//==============
        event ModifyPlotEventHandler myModifyPlotEvent;

		//===============
		// Properties
		//===============

        IDataStore Data { get; set; }	    // für die direkte Datenverwaltung
        /// <summary>
        /// The plot holds a reference to this style object, so changes made through the style's
        /// setters apply to the plot.
        /// </summary>
        IPlotStyle PlotStyle { get; set; }	// Referenz auf das PlotStylePlotitem
		IScale ScaleX { get; set; }	        // Zeiger auf die X-Achse
		IScale ScaleY { get; set; }	        // Zeiger auf die Y-Achse
		/// <summary>
		/// The t-axis is used for time-based plots, in the same way as ScaleX and ScaleY.
		/// </summary>
		IScale Scale_t { get; set; }		// Zeiger auf die t-Achse
		string Name { get; set; }			// besitzt das Plotitem einen individuellen Namen?
        bool Modified { get; set; }			// wurde dieses Item verändert?
        bool Showplot { get; set; }			// soll die Kurve gezeigt werden?
        int Speed { get; set; }				// Plotspeed für dieses Item 

		//===========
		// Methods
		//===========
        int Paint();
		void UpdateDrawingRegion();         // diese Methode updatet die Region, die von diesem Item belegt wird
        /// <summary>
        /// Reconnects the plot to a scale so that it stays attached to a valid axis even if its
        /// current axis is removed.
        /// </summary>
        void ConnectToScale(IScale scale);  // falls eine Achse gelöscht wird und trotzdem die Achse auf das Item zeigen muß.
		void SaveToFile(String filename);	// Item auf File abspeichern
	}
}
