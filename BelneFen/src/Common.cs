/*
 * Defines the shared event delegates and enumerations, a serializable PlotStyle holding line and
 * marker appearance, and a static ErrorReport helper. Each PlotStyle setter stores its value and
 * calls FireEvent, which synchronously raises PlotStyleEvent. An exception from a subscriber is
 * caught there and passed to ErrorReport.Report. By default Report rethrows it, so it leaves the
 * setter; after ReportIntern it shows an OK/Cancel box instead and FireEvent returns -1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelneFen
{
    //****************************
    /// <summary>
	/// Declarations for data management
	/// </summary>
    //****************************
    #region Delegates

    [Serializable()]
	public delegate void ModifyDataEventHandler(object obj,EventArgs e);
	/// <summary>
	/// All six delegates share the (object, EventArgs) shape; PlotStyle raises its event with
	/// itself as sender and EventArgs.Empty.
	/// </summary>
	[Serializable()]
	public delegate void ModifyPlotEventHandler(object obj,EventArgs e);
	[Serializable()]
	public delegate void ModifyPlotStyleEventHandler(object obj,EventArgs e);
	[Serializable()]
	public delegate void ModifyPlotManagerEventHandler(object obj,EventArgs e);
	[Serializable()]
	public delegate void ModifyScaleEventHandler(object obj,EventArgs e);
    [Serializable()]
	public delegate void ModifyScaleStyleEventHandler(object obj,EventArgs e);
    #endregion

    #region Public Enumerations
    /// <summary>
    /// Members carry explicit numbers, so each keeps its integer value even if the list is
    /// reordered.
    /// </summary>
    [Serializable()]
	public enum ETimeFormat
    {
        Extended = 0,
        Date = 1,
        Time = 2,
        Secs = 3,
        Secs_And_Millsecs = 4,
        Millsecs = 5
    };
    [Serializable()]
	public enum ENumberFormat
    {
        Float = 0,
        Scientific = 1
    };
    [Serializable()]
    public enum EPlotType
    {
        YX = 0,
        Yt = 1,
        Scope = 2
    };

    [Serializable()]
    public enum ELineStyle
    {
        Solid = 0,
        Dash = 1,
        Dot = 2,
        DashDot = 3,
        DashDotDot = 4,
        NoLine = 5
    };
    [Serializable()]
    public enum EMarkerType
    {
        Dot = 0,
        Cross = 1,
        Plus = 2,
        Circle = 3,
        Custom = 4,
        None = 5
    };

    [Serializable()]
    public enum EScaleType		// dieser Type gibt an an welcher Stelle die Achse dargestellt wird			
    {
        X = 0,
        Y = 1,
        t = 2
    }
    #endregion

    #region Internal Enumerations
    [Serializable()]
	internal enum EScaleEventType
	{
		Style=0,
		Scaling=1
	};
    #endregion

	//************************
	// PlotStyle Class
    //************************
    [Serializable()]
    public class PlotStyle : IPlotStyle
    {
        #region Events and Delegates

        /// <summary>
        /// NonSerialized keeps subscribers out of the serialized form, so a deserialized style has
        /// no subscribers and FireEvent does nothing until handlers are attached again.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event ModifyPlotStyleEventHandler PlotStyleEvent;

        #endregion

        #region Global Variables

        #endregion
	
        #region Global Constants
    
        /// <summary>
        /// These defaults are mutable statics read by the parameterless constructor and the two
        /// constructors chained to it; changing one affects only styles created afterwards, not
        /// existing ones.
        /// </summary>
        public static int DefaultMarkerSize = 10;
        public static Color DefaultPlotLineColor = Color.Black;
	    public static Color DefaultPlotMarkerColor = Color.Red;
        public static ELineStyle DefaultPlotLineStyle = ELineStyle.Solid;
        public static EMarkerType DefaultMarkerType = EMarkerType.None;
        public static int DefaultPlotLineWidth = 1;

		#endregion
			
	    #region Member Variables 
        private Color linecolor;
	    private Color markercolor;
        private ELineStyle linestyle;
	    private int markersize;
        private int linewidth;
        private EMarkerType markerType;
        private Bitmap custommarker = null;
		#endregion
		
        #region Constructors
        /// <summary>
        /// Constructors write fields directly, not through the setters, so building a style never
        /// calls FireEvent.
        /// </summary>
        public PlotStyle()
        {
            linecolor = DefaultPlotLineColor;
            markercolor = DefaultPlotMarkerColor;
            linestyle = DefaultPlotLineStyle;
            markersize = DefaultMarkerSize;
            markerType = DefaultMarkerType;
            linewidth = DefaultPlotLineWidth;
        }
	    /// <summary>
	    /// Copies the six appearance values from any IPlotStyle implementation; the new style
	    /// starts with no PlotStyleEvent subscribers of its own.
	    /// </summary>
	    public PlotStyle(IPlotStyle source)
		{
			this.linecolor = source.LineColor;
			this.markercolor = source.MarkerColor; 
			this.linestyle = source.LineStyle;
			this.markersize = source.MarkerSize;
            this.markerType = source.MarkerType;
            this.linewidth = source.LineWidth;
		}
        /// <summary>
        /// Runs the parameterless constructor first, so every value not passed in keeps its static
        /// default; e.g. new PlotStyle(Color.Blue) yields a solid, width 1 blue line with no
        /// marker.
        /// </summary>
        public PlotStyle(Color linecolor) : this()
        {
            this.linecolor = linecolor;
        }
        public PlotStyle(Color linecolor, ELineStyle linestyle) : this()
        {
            this.linecolor = linecolor;
            this.linestyle = linestyle;
        }
		#endregion

		#region Bitmap

        public Bitmap CustomMarker	
		{
			get 
			{ 
				return custommarker; 
			}
			set
			{
                 // The given image is copied into a new square Bitmap of the current MarkerSize,
                 // e.g. 10 x 10 with the default; a later MarkerSize change does not rescale it,
                 // so set MarkerSize first.
                 custommarker = new Bitmap(value, new Size(markersize, markersize));
                 FireEvent();
			}
		}
		#endregion

        #region Properties

        public Color LineColor		
		{
			get 
			{ 
				return linecolor; 
			}
			set
			{
				linecolor=value;
                FireEvent();
			}
		}
		public Color MarkerColor	
		{
			get 
			{ 
				return markercolor; 
			}
			set
			{
				markercolor=value;
                FireEvent();
			}
		}
        public ELineStyle LineStyle		
		{
			get 
			{ 
				return linestyle; 
			}
			set
			{
				linestyle=value;
                FireEvent();
			}
		}
        public int LineWidth
        {
            get
            {
                return linewidth;
            }
            set
            {
                linewidth = value;
                FireEvent();
            }
        }
        public int MarkerSize		
		{
			get 
			{ 
				return markersize; 
			}
			set
			{
				markersize=value;
                FireEvent(); 
			}
		}
		public EMarkerType MarkerType		
		{
			get 
			{ 
				return markerType; 
			}
			set
			{
				markerType=value;
                FireEvent();
			}
		}
    #endregion

    #region Event Firing
        /// <summary>
        /// Returns 0 when there are no subscribers or none threw, and -1 only when a handler threw
        /// and ErrorReport.Report returned instead of rethrowing; the property setters ignore this
        /// value.
        /// </summary>
        private int FireEvent()
        {
            if (PlotStyleEvent != null) // Wenn jemand interessiert ist, dann informiere die Applikation. return = 0
            {
                try
                {
                    PlotStyleEvent(this, EventArgs.Empty);
                    return 0;
                }
                catch (Exception exception)
                {
                    String message = ToString() + ".FireEvent";
                    ErrorReport.Report(exception, message);
                    return -1;
                }
            }
            else return 0;
        }
    #endregion
}// End of class PlotStyle
} // End of namespace

namespace BelneFen
{
    /// <summary>
    /// Static-only helper: the private constructor prevents instances, and its only state is one
    /// static flag shared by every caller.
    /// </summary>
    internal class ErrorReport
    {

        #region Global Member Variables
        /// <summary>
        /// True by default, so Report rethrows unless ReportIntern has been called.
        /// </summary>
        private static bool reporttoclient = true;
        #endregion
        #region Constructors
        private ErrorReport(Exception ex)
        {
        }
        #endregion

        public static void Report(Exception ex, String message)
        {
            String txt = "";
            txt = "Error: ";
            txt = txt + "\n" + message;
            txt = txt + "\nError Type:" + ex.GetType().FullName;
            txt = txt + "\nMessage: " + ex.Message;
            txt += "\n\nClick OK to continue...";
            txt += "\n or CANCEL to abort the application...";
			
			if (reporttoclient)
			{
				// While the flag is set, FireEvent's catch block never reaches its return -1; the
				// exception propagates out to whoever set the property.
				throw ex;
			}
			
            DialogResult response = MessageBox.Show(txt, "PlotPad: Error Report - DON'T PANIC!",MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
            // Cancel calls Application.Exit; OK simply returns, letting the caller continue.
            if (response == DialogResult.Cancel)
            {
                System.Windows.Forms.Application.Exit();
            }
        }
		/// <summary>
		/// Switches between rethrowing (ReportToClient) and showing a message box (ReportIntern);
		/// the flag is static, so the choice applies to every later Report call.
		/// </summary>
		public static void ReportToClient()
		{
			reporttoclient = true;
		}
		public static void ReportIntern()
		{
			reporttoclient = false;
		}
    } // End of class ErrorReport
} // End of namespace
