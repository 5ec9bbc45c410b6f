/*
 * Declares the appearance settings a plot uses and the event raised when one changes; PlotStyle
 * implements it, firing PlotStyleEvent from each setter.
 */
using System.Drawing;
namespace BelneFen
{
	//**************************
	/// <summary>
	/// Interface for styles of plot.
	/// </summary>
	//**************************	
	public interface IPlotStyle
	{
		//===============
		// Events
		//===============

		event ModifyPlotStyleEventHandler PlotStyleEvent;

		//================
		// Properties
		//================
		
		Color LineColor	        { get; set; }
		Color MarkerColor		{ get; set; }
        ELineStyle LineStyle	{ get; set; }
        int LineWidth           { get; set; }
		int MarkerSize			{ get; set; }
		EMarkerType MarkerType	{ get; set; }
		/// <summary>
		/// PlotStyle scales an assigned bitmap to MarkerSize.
		/// </summary>
		Bitmap CustomMarker		{ get; set; }
    }
}
