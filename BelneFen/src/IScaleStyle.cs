/*
 * Declares axis appearance settings (label, grid color, line style and spacing, text color,
 * visibility flags) and the event raised when they change.
 */
using System;
using System.Drawing;
namespace BelneFen
{
	//******************************
	/// <summary>
	/// Interface für Scalen 
	/// </summary>
	//******************************
    #region Interface Description
	        
        public interface IScaleStyle
		{
			#region Events
			event ModifyScaleStyleEventHandler myModifyScaleStyleEvent;
			#endregion
			#region Properties

			String Label { get;		set; }
			Color Gridcolor { get;		set; }
			ELineStyle Gridlinestyle { get; set; }
			bool AutoGrid { get; set; }
			bool ShowGrid { get;		set; }
			bool SubGrid { get;		set; }
			bool ShowScale { get;		set; }
			Color TextColor { get;		set; }
			/// <summary>
			/// Grid spacing comes in two forms: a numeric GridDistance and a TimeSpan GridSpan.
			/// </summary>
			double GridDistance { get;		set; }
			TimeSpan GridSpan { get;		set; }
			#endregion
		}
		#endregion
}
