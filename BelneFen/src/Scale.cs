using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BelneFen.Properties;
namespace BelneFen
{
    /// <summary>
    /// A Class representing a PlotScale, i.e. one line of Xaxis or Yaxis
    /// </summary>
    [Serializable]
    public class Scale : IScale, IDisposable
	{
		/// <summary>
		/// initial count of objects 
		/// </summary>
		static public int objectcount = 0;
        /// <summary>
        /// The Minimal predefined absolute value for min
        /// </summary>
		static public double ScaleMin = 0.1d;
        /// <summary>
        /// The Maximum predefined absolute value for max
        /// </summary>
        static public double ScaleMax = 1d;
        /// <summary>
        /// Defines this scale appearance
        /// </summary>
		private IScaleStyle style = null;
        /// <summary>
        /// The string format, which will be used to format scale numbers
        /// </summary>
		private string textformat = "";
        /// <summary>
        /// The TimeSpan that is used for AutoDistance(collected from this._manager)
        /// </summary>
        private TimeSpan autospan = new TimeSpan();
        /// <summary>
        /// The minimum timespan value that is used for AutoDistance
        /// </summary>
        public static TimeSpan MinimumSpan = new TimeSpan(0, 0, 0, 0, 1);
		/// <summary>
		/// The timespan value thats selected to be displayed in scope plots
		/// </summary>
        public static TimeSpan DefaultScopeSpan = new TimeSpan(0, 0, 2);     
        /// <summary>
        /// A number of flexible calls assigned to inherit from this base class
        /// </summary>
		private GetRanges myGetRange;
		/// <summary>
		/// The constructors bind these delegates to the X, Y or t variants, and the public members
		/// call through them.
		/// </summary>
		private GetEndPoint myGetEndPoint;
   		private GetStartPoint myGetStartPoint;
		private Updatecall myUpdatecall;
		private GetTextPosition myGetTextPosition;
		private GetMaxTextWidthcall myGetMaxTextWidthcall;
		private GetMaxTextHeightcall myGetMaxTextHeightcall;
		private DrawAxisLabel myDrawAxisLabel;
		private GetOffset myGetOffset;
		/// <summary>
		/// Stores the Scaletype (_x,_y,_t)
		/// </summary>
		private EScaleType scaletype;
		/// <summary>
		/// Stores the current time formatting type if Scaletype == _t
		/// </summary>
		private ETimeFormat timeformat;
		/// <summary>
		/// Stores the current font these scale numbers will be displayed with
		/// </summary>
		private Font scalefont = SystemFonts.DefaultFont;
		/// <summary>
		/// The top display boundary for this scale axis (could be the top right Axis, or one further left)
		/// </summary>
		private double displaylimit_high = 0;
		/// <summary>
		/// The low display boundary for this scale axis (could be the buttom center Axis, or one further left)		
		/// </summary>
		private double displaylimit_low = 0;
        /// <summary>
        /// Format of the scale numbers, float or scientific
        /// </summary>
        private ENumberFormat numberformat;
		/// <summary>
		/// A factor to scale up or down the size of two pixels in the interface 
		/// (NOT User->Plot Scaling!), for example: 0.5 => 1L = .5 pixel. 
		/// </summary>
		private double scalefactor = 0;
		/// <summary>
		/// boolean flag to determine wether to manipulate lin or log aspects 
		/// (and plotting!)
		/// </summary>
		private bool log = false;
		/// <summary>
		/// boolean flag to determine wether this scale depends on the min/max 
		/// values of the dataseries
		/// </summary>
		private bool fit = true;
		/// <summary>
		/// if one of the public scale properties has been modified, the plot manager 
		/// who owns this scale will call a function that notifies the plotmanager.
		/// </summary>
		private bool modified = true;
		/// <summary>
		///  name of the plotscale
		/// </summary>
		private String name = "";
		/// <summary>
		/// A variable representing the Screenposition of zero on the actual scale 
		/// (only X an Y, not Time
		/// </summary>
		private double origin = 0;
		/// <summary>
		/// the minimum display value, if Fit is false
		/// </summary>
		private double min = ScaleMin;
		/// <summary>
		/// The maximun display value, if Fit is false
		/// </summary>
		private double max = ScaleMax;
		/// <summary>
		///  ticks variables to represent the display range of the scale if type = _t
		/// </summary>
		private long minticks = 0;
		/// <summary>
		/// ticks variables to represent the display range of the scale if type = _t
		/// </summary>
		private long maxticks = 0;
		/// <summary>
		/// Lets proceed with something usable, we need a Plot Manager def.
		/// This is a Nonserialized member object!
		/// </summary>
		[NonSerialized]
		private IPlotManager manager = null;
		/// <summary>
		/// remember disposing
		/// </summary>
		private bool disposed = false;
        /// <summary>
        /// The distance between this._autodistance scale lines
        /// </summary>
        private double autodistance = 0d;
		/// <summary>
		/// The number of sections the scale will be partioned in, if AutoSpan
		/// </summary>
		private int autospansections = DefaultAutoSpanSections;
		/// <summary>
		/// The default number sections for AutoSpan scale numbers
		/// </summary>
		public static int DefaultAutoSpanSections = 4;
        /// <summary>
        /// the minimum TimeSpan value
        /// </summary>
        private TimeSpan minspan = MinimumSpan;
        /// <summary>
        /// MultiCast Invocation Delegates to collect Update calls to subscribers
        /// </summary>
        [NonSerialized]
        private ModifyScaleEventHandler modifyscaleevent;
        /// <summary>
        ///  Implementation of the ModifyScaleEventHandler delegeate
        /// </summary>
        public event ModifyScaleEventHandler ModifyScaleEvent
        {
            // Synchronized locks this instance, serializing add and remove. FireEvent reads
            // modifyscaleevent without that lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.modifyscaleevent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.modifyscaleevent -= value; }
        }
        /// <summary>
		///  Main class constructor - needs a pliot manager!  
		/// </summary>
		/// <param name="manager">The IPlotManager who seves this ScaleWidget in the main container</param>
		/// <param name="type">The ScaleType: _x, _y, or _t</param>
		public Scale( IPlotManager manager, EScaleType type )
		{
			this.manager = manager;
			// Assigned before any NumberFormat or TimeFormat set, because both setters check the
			// scale type.
			this.scaletype = type;
			// objectcount is read before the increment, so the numeric suffix is unique across all
			// Scale instances.
			this.name = type.ToString() + objectcount.ToString(); // Scalename is e.g. _x, _y, or _t
			this.style = new ScaleStyle( this.scaletype.ToString() + Resources.DefaultScaleName );
			// Set before NumberFormat, because that setter changes nothing when the value already
			// equals numberformat.
			this.textformat = Resources.CommonTextFormat;
			this.log = false;
			this.fit = true;
			this.modified = true;
			this.scalefont = SystemFonts.DefaultFont; 			
			objectcount++;
			// Starts with a 1 ms window at construction time, so the time scale has a non-zero
			// range before any data is seen.
			this.minticks = DateTime.Now.Ticks;
			this.maxticks = DateTime.Now.Ticks + this.minspan.Ticks;
			switch( this.scaletype )
			{
				case EScaleType.X:
					this.NumberFormat = ENumberFormat.Float;
					this.myGetRange = new GetRanges( this.GetRangesX );
					this.myUpdatecall = new Updatecall( this.UpdateX );
					this.myGetStartPoint = new GetStartPoint( this.GetStartPointX );
					this.myGetEndPoint = new GetEndPoint( this.GetEndPointX );
					this.myGetTextPosition = new GetTextPosition( this.GetTextPositionX );
					this.myGetMaxTextWidthcall = new GetMaxTextWidthcall( this.GetMaxTextWidthX );
					this.myGetMaxTextHeightcall = new GetMaxTextHeightcall( this.GetMaxTextHeightX );
					this.myDrawAxisLabel = new DrawAxisLabel( this.DrawAxisLabelX );
					this.myGetOffset = new GetOffset( this.GetOffsetX );
				break;
				case EScaleType.Y:
					this.NumberFormat = ENumberFormat.Float;
					this.myGetRange = new GetRanges( this.GetRangesY );
					this.myUpdatecall = new Updatecall( this.UpdateY );
					this.myGetStartPoint = new GetStartPoint( this.GetStartPointY );
					this.myGetEndPoint = new GetEndPoint( this.GetEndPointY );
					this.myGetTextPosition = new GetTextPosition( this.GetTextPositionY );
					this.myGetMaxTextWidthcall = new GetMaxTextWidthcall( this.GetMaxTextWidthY );
					this.myGetMaxTextHeightcall = new GetMaxTextHeightcall( this.GetMaxTextHeightY );
					this.myDrawAxisLabel = new DrawAxisLabel( this.DrawAxisLabelY );
					this.myGetOffset = new GetOffset( this.GetOffsetY );
				break;
				case EScaleType.t:
					this.NumberFormat = ENumberFormat.Float;
					this.TimeFormat = ETimeFormat.Time;
					this.myGetRange = new GetRanges( this.GetRanges_t );
					this.myUpdatecall = new Updatecall( this.Update_t );
					this.myGetOffset = new GetOffset( this.GetOffset_t );
					this.myGetStartPoint = new GetStartPoint( this.GetStartPoint_t );
					this.myGetEndPoint = new GetEndPoint( this.GetEndPoint_t );
					this.myGetTextPosition = new GetTextPosition( this.GetTextPosition_t );
					// A t scale reuses the X width call, which returns 0: it takes vertical space
					// only.
					this.myGetMaxTextWidthcall = new GetMaxTextWidthcall( this.GetMaxTextWidthX );
					this.myGetMaxTextHeightcall = new GetMaxTextHeightcall( this.GetMaxTextHeight_t );
					this.myDrawAxisLabel = new DrawAxisLabel( this.DrawAxisLabel_t );
				break;
			}
			this.style.myModifyScaleStyleEvent += new ModifyScaleStyleEventHandler( this.OnModifyScaleStyle );
            // Takes the font and colors from Parent when there is one. manager itself must be
            // non-null here.
            if (manager.Parent != null) this.SetDefaultStyle();
		}
		/// <summary>
		/// Constructor with IPlotManager, type and custom label arguments
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="type"></param>
		/// <param name="label"></param>
		public Scale( IPlotManager manager, EScaleType type, String label ) : this( manager, type )
		{
			this.style.Label  = label;
		}
		/// <summary>
		/// Copy Constructor.
		/// </summary>
		/// <param name="manager">The new parent for the copy</param>
		/// <param name="source">The copy source</param>
		public Scale( IPlotManager manager, IScale source )
		{
			this.manager = manager;
			this.scalefont = source.Scalefont;
			// Must precede the NumberFormat set below, which checks the type.
			this.scaletype = source.Scaletype;
			this.name = source.Name;
			// Set before NumberFormat, which changes nothing when the value is already Float.
			this.textformat = Resources.CommonTextFormat;
			this.NumberFormat = source.NumberFormat;
			this.style = new ScaleStyle( source.Style );
			// The copy gets its own style copy and listens to it, so style changes on the copy
			// notify the copy's subscribers.
			this.style.myModifyScaleStyleEvent += new ModifyScaleStyleEventHandler( this.OnModifyScaleStyle );
			this.log = source.Log;
			this.fit = source.Fit;
			this.modified = true;

			objectcount++;
			this.min = source.Min;
			this.max = source.Max;
			this.minticks = source.Minticks;
			this.maxticks = source.Maxticks;
			switch( source.Scaletype )
			{
				case EScaleType.X:
					this.myGetRange = new GetRanges( this.GetRangesX );
					this.myUpdatecall = new Updatecall( this.UpdateX );
					this.myGetStartPoint = new GetStartPoint( this.GetStartPointX );
					this.myGetEndPoint = new GetEndPoint( this.GetEndPointX );
					this.myGetTextPosition = new GetTextPosition( this.GetTextPositionX );
					this.myGetMaxTextWidthcall = new GetMaxTextWidthcall( this.GetMaxTextWidthX );
					this.myGetMaxTextHeightcall = new GetMaxTextHeightcall( this.GetMaxTextHeightX );
					this.myDrawAxisLabel = new DrawAxisLabel( this.DrawAxisLabelX );
					this.myGetOffset = new GetOffset( this.GetOffsetX );
				break;
				case EScaleType.Y:
					this.myGetRange = new GetRanges( this.GetRangesY );
					this.myUpdatecall = new Updatecall( this.UpdateY );
					this.myGetStartPoint = new GetStartPoint( this.GetStartPointY );
					this.myGetEndPoint = new GetEndPoint( this.GetEndPointY );
					this.myGetTextPosition = new GetTextPosition( this.GetTextPositionY );
					this.myGetMaxTextWidthcall = new GetMaxTextWidthcall( this.GetMaxTextWidthY );
					this.myGetMaxTextHeightcall = new GetMaxTextHeightcall( this.GetMaxTextHeightY );
					this.myDrawAxisLabel = new DrawAxisLabel( this.DrawAxisLabelY );
					this.myGetOffset = new GetOffset( this.GetOffsetY );
				break;
				case EScaleType.t:
					this.TimeFormat = source.TimeFormat;			
					this.myGetRange = new GetRanges( this.GetRanges_t );
					this.myUpdatecall = new Updatecall( this.Update_t );
					this.myGetOffset = new GetOffset( this.GetOffset_t );
					this.myGetStartPoint = new GetStartPoint( this.GetStartPoint_t );
					this.myGetEndPoint = new GetEndPoint( this.GetEndPoint_t );
					this.myGetTextPosition = new GetTextPosition( this.GetTextPosition_t );
					this.myGetMaxTextWidthcall = new GetMaxTextWidthcall( this.GetMaxTextWidthX );
					this.myGetMaxTextHeightcall = new GetMaxTextHeightcall( this.GetMaxTextHeight_t );
					this.myDrawAxisLabel = new DrawAxisLabel( this.DrawAxisLabel_t );
				break;
			}
		}

		/// <summary>
		/// Get/Sets the number of sections the scale will be partioned in, if AutoSpan
		/// </summary>
		public int AutoSpanSections
		{
			get
			{	return this.autospansections;	}
			set
			{	if (value != this.autospansections)
				{
					this.autospansections = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}		
		/// <summary>
		/// Get Default ScaleType
		/// </summary>
		public EScaleType Scaletype
		{
			get
			{	return this.scaletype;	}
		}
		/// <summary>
        /// Get/Set the fonttype the numbers of this scale will be drawn with
		/// </summary>
        public Font Scalefont
		{
			get
			{	return this.scalefont;	}
			set
			{	
				if( value != this.scalefont )
				{	
					this.modified = true;
					this.scalefont = value;	
					this.FireEvent();
				}
			}
		}		
        /// <summary>
        /// get current scale ratio
        /// </summary>
		public double Scalefactor
		{
			get
			{	return this.scalefactor;	}
		}
		/// <summary>
		/// Get/Set scale numbers format, either Float or Scientific
		/// </summary>
		public ENumberFormat NumberFormat
		{
			get
			{	return this.numberformat;	}
			set
			{
				if( this.scaletype == EScaleType.t )
					return;
				if( value != this.numberformat )
				{
					this.numberformat = value;
					this.modified = true;
					switch( this.numberformat )
					{
						case ENumberFormat.Float:
							this.textformat = Resources.CommonTextFormat;
						break;
						case ENumberFormat.Scientific:
							this.textformat = Resources.ScientificTextFormat;
						break;
					}
					this.FireEvent();
				}
			}
		}
        /// <summary>
        /// Sets/Gets the scaletime format 
        /// </summary>
		public ETimeFormat TimeFormat
		{
			get
			{	return this.timeformat;	}
			set
			{	
				if( this.scaletype != EScaleType.t )
					return;
				if( value != this.timeformat )
				{
					this.timeformat = value;
					this.modified = true;
					switch( this.timeformat )
					{
					case ETimeFormat.Date:
						this.textformat = Resources.TimeFormatExt_DatePart;
					break;
					case ETimeFormat.Extended:
						this.textformat = Resources.TimeFormatExt_DatePart;
					break;
					case ETimeFormat.Time:
						this.textformat = Resources.TimeFormatFull;
					break;
					case ETimeFormat.Secs:
						this.textformat = Resources.TimeFormatSecs;
					break;
					case ETimeFormat.Secs_And_Millsecs:
						this.textformat = Resources.TimeFormatSecsMills;
					break;
					case ETimeFormat.Millsecs:
						this.textformat = Resources.TimeFormatMilliSecs;
					break;
					}
				}
				this.FireEvent();
			}
		}
		/// <summary>
		/// Get Screen position of zero value on this scale (only x and y)
		/// </summary>
		public double Origin
		{
			get
			{	return this.origin;	}
		}

		/// <summary>
		/// Set/Gets boolean flag wether to manipulate lin or log mode (and plotting)
		/// </summary>
		public bool	Log
		{
			get
			{	return this.log;	}
			set
			{
				// A running paint holds this lock. Log set between its fit, which refuses a log
				// range that holds 0, and its drawing would make DrawLogScale loop without end.
				lock( this.manager.GDI )
				if( value != this.log )
				{
					this.log = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Set/Gets boolean flag wether this plot scale depends on the min/max values the dataseries
		/// </summary>
		public bool	Fit
		{
			get
			{	return this.fit;	}
			set
			{	
				// The paint thread fits the scale under this lock; limits set meanwhile wait.
				lock( this.manager )
				if( value != this.fit )
				{
					this.fit = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Set/Gets this scale as modified. i. e. it is time to inform this scales plotmanager for notification
		/// </summary>
		public bool	Modified
		{
			get
			{	return this.modified;	}
			set
			{	
				if( value != this.modified )
				{
					this.modified = value;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Get the Scale name
		/// </summary>
		public String Name
		{
			get
			{	return this.name;	}
		}

		/// <summary>
		/// Get/Set the strict minimum value this scale will display, if this.Fit is false
		/// </summary>
		public double	Min
		{
			get
			{	return this.min;	}
			set
			{	
				// A new minimum is taken only below the maximum. Example: with min 1 and max 3,
				// setting Min = 5 is rejected.
				lock( this.manager )
				if( value != this.min && value < this.max )
				{
					this.min = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Get/Set the strict maximum value this scale will display if this.Fit is false
		/// </summary>
		public double	Max
		{
			get
			{	return this.max; } 
			set
			{	
				// Same rule as Min: a new maximum is taken only above the minimum.
				lock( this.manager )
				if( value != this.max && value > this.min )
				{
					this.max = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Get/Set - if Scaletype == _t the strict min ticks value this scale will display if this.Fit is false
		/// </summary>
		public long Minticks
		{
			get
			{	return this.minticks;	}
			set
			{	
				lock( this.manager )
				if( value != this.minticks && value < this.maxticks )
				{
					this.minticks = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Get/Set - if Scaletype == _t the strict maximum ticks value this scale will display if this.Fit is false
		/// </summary>
		public long Maxticks
		{
			get
			{	return this.maxticks;	}
			set
			{	
				lock( this.manager )
				if( value != this.maxticks && value > this.minticks )
				{
					this.maxticks = value;
					this.modified = true;
					this.FireEvent();
				}
			}
		}

		/// <summary>
		/// Get/Set the scale apperance style
		/// </summary>
		public IScaleStyle Style
		{
			get
			{	return this.style;	}
			set
			{	
				if( value != this.style )
				{
					this.modified = true;
					this.style.myModifyScaleStyleEvent -= new ModifyScaleStyleEventHandler( this.OnModifyScaleStyle );
					this.style = value;
					this.style.myModifyScaleStyleEvent += new ModifyScaleStyleEventHandler( this.OnModifyScaleStyle );
					this.FireEvent();
				}
			}
		}

		

		/// <summary>
		/// get minimum and maximum if type is _x
		/// </summary>
		private void GetRangesX()
		{
			try
			{
				List<IPlot> plots = new List<IPlot>();
				for( int i = 0; i < this.manager.Plots.Count; i++ )
					if( this.manager.Plots[ i ].ScaleX == this && this.manager.Plots[ i ].Showplot )
						plots.Add( this.manager.Plots[ i ] );  
				// initial assignments
				if( plots.Count != 0 )
				{
					// The initial values go straight into the fields, bypassing the Min/Max guard
					// and the event. Only the widening steps below go through the properties and
					// fire ModifyScaleEvent. With no shown plot, min and max keep their previous
					// values.
					this.min = plots[ 0 ].Data.MinimumX;
					this.max = plots[ 0 ].Data.MaximumX;
				}
				// Keeps the range non-zero, since UpdateX and UpdateY divide by it. Example: a
				// single value 5 yields the range 5..6.
				if( this.max == this.min )
					this.max = this.min + 1;
				// now loop across all plots
                for (int i = 0; i < plots.Count; i++ )
				{					
					if( plots[ i ].Data.MaximumX > this.max )
						this.Max = plots[ i ].Data.MaximumX;
					if( plots[ i ].Data.MinimumX < this.min )
						this.Min = plots[ i ].Data.MinimumX;            
				}
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetRangesX";
				ErrorReport.Report( ex, location );
			}
		}
		/// <summary>
		/// get minimum and maximum if type is _y
		/// </summary>
		private void GetRangesY()
		{
			try
			{
				List<IPlot> plots = new List<IPlot>();
				for( int i = 0; i < this.manager.Plots.Count; i++ )
					if( this.manager.Plots[ i ].ScaleY == this && this.manager.Plots[ i ].Showplot )
						plots.Add( this.manager.Plots[ i ] );  
				// initial asignments
				if( plots.Count != 0 )
				{
					this.min = plots[ 0 ].Data.MinimumY;
					this.max = plots[ 0 ].Data.MaximumY;
				}
				if( this.max == this.min )
					this.max = this.min + 1;
				// now loop across all plots
                for (int i = 0; i < plots.Count; i++ )
				{
					if( plots[ i ].Data.MaximumY > this.max )
						this.Max = plots[ i ].Data.MaximumY;
					if( plots[ i ].Data.MinimumY < this.min )
						this.Min = plots[ i ].Data.MinimumY;								
				}
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetRangesY";
				ErrorReport.Report( ex, location );
			}
		}
		/// <summary>
		/// get minimum and maximum if type is _t
		/// </summary>
		private void GetRanges_t()
		{
			try
			{
				List<IPlot> plots = new List<IPlot>();
				for (int i = 0; i < this.manager.Plots.Count; i++)
					if (this.manager.Plots[i].Scale_t == this && this.manager.Plots[i].Showplot)
						plots.Add(this.manager.Plots[i]);  
				// initial assignments
				if (plots.Count != 0 && plots[0].Data.TupelList.Count != 0)
				{
					this.minticks = plots[ 0 ].Data.TStart.Ticks;
					this.maxticks = plots[ 0 ].Data.TStop.Ticks;
				}
				// Equal start and stop ticks are widened by minspan, 1 ms by default, so the time
				// scale factor has a non-zero range.
				if (this.maxticks == this.minticks)
					this.maxticks = this.minticks + this.minspan.Ticks;
				// now loop across all plots
                for (int i = 0; i < plots.Count; i++ )
				{
					if( plots[ i ].Data.TStop.Ticks > this.maxticks )
						this.Maxticks = plots[ i ].Data.TStop.Ticks;
					if( plots[ i ].Data.TStart.Ticks < this.minticks )
						this.Minticks = plots[ i ].Data.TStart.Ticks;
				}
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetRanges_t";
				ErrorReport.Report( ex, location );
			}
		}		
		/// <summary>
		/// get updated points positions and scalefactor plus origin of the base axis if type is _X
		/// </summary>		
		void UpdateX()
		{
			String location;
			try
			{
                // All layout and drawing lock on the manager object, which serializes them with
                // any other code locking it.
                lock (this.manager)
				{
                    if (this.fit)
						this.myGetRange();
                    // Log10 is undefined at or below zero, so the scale falls back to linear. This
                    // goes through the Log property and so fires ModifyScaleEvent.
                    if ((this.log && this.min <= 0) || (this.log && this.max <= 0)) 
                        this.Log = false;
					this.displaylimit_high = this.manager.DisplayRect.Width;
					this.displaylimit_low = this.manager.TotalTextWidthYAxis;
                    if (this.log)
                    {
						// Log X uses a negative scale factor, so pixel = origin - log10(v) *
						// scalefactor grows with v, as DrawLogScale computes it. Example: min 1,
						// max 1000, width 400 and Y text width 100 give scalefactor -100 and
						// origin 100. The decade 10^3 then lands at 100 + 300 = 400, the right
						// edge.
						this.scalefactor = -( this.manager.DisplayRect.Width - this.manager.TotalTextWidthYAxis ) / ( Math.Log10( this.max ) - Math.Log10( this.min ) );
						this.origin = Math.Log10( this.min ) * this.scalefactor + this.manager.TotalTextWidthYAxis;
                    }
                    else
                    {
                        if (this.style.AutoGrid)
                            this.autodistance = this.GetAutoDistance();
                        else
                            this.autodistance = this.style.GridDistance;
						// Linear X maps value v to origin + v * scalefactor, so min lands on the Y
						// text edge and max on the right edge. Example: min 0, max 10, width 600
						// and Y text width 100 give scalefactor 50 and origin 100; v = 10 lands at
						// 600.
						this.scalefactor = ( this.manager.DisplayRect.Width - this.manager.TotalTextWidthYAxis ) / Math.Abs( this.min - this.max );
						this.origin = -this.min * this.scalefactor + this.manager.TotalTextWidthYAxis;
                    }
				}
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".UpdateX";
				ErrorReport.Report( ex, location );
			}
		}
		/// <summary>
		/// get updated points positions and scalefactor plus origin of the base axis if type is _Y
		/// </summary>
		void UpdateY()
		{
			String location;
			try
			{
                lock (this.manager)
				{
					float	topspace =0f;
					// Reserves space at the bottom for the X or time axis text, depending on the
					// plot type.
					if( this.manager.Type == EPlotType.YX )
						topspace = this.manager.TotalTextHeightXAxis;
					if( this.manager.Type == EPlotType.Yt || this.manager.Type == EPlotType.Scope )
						topspace = this.manager.TotalTextHeight_tAxis;
                    if (this.fit)
						this.myGetRange();
                    if ((this.log && this.min <= 0) || (this.log && this.max <= 0)) 
                        this.Log = false;
					this.displaylimit_high = this.manager.DisplayRect.Height-topspace;
					this.displaylimit_low = 0;
                    if (this.log)
                    {						
						// Log Y uses a positive factor with pixel = origin - log10(v) *
						// scalefactor. This puts max at 0 and min at the height less topspace.
						this.scalefactor = ( this.manager.DisplayRect.Height-topspace ) / ( Math.Log10( this.max ) - Math.Log10( this.min ) );
						this.origin = Math.Log10( this.max ) * this.scalefactor;
                    }
                    else
                    {
                        if (this.style.AutoGrid)
                            this.autodistance = this.GetAutoDistance();
                        else
                            this.autodistance = this.style.GridDistance;
						// Screen Y grows downward, so the linear factor is negative. origin = -max
						// * scalefactor puts max at pixel 0 and min at the height less topspace.
						// Example: min 0, max 100, height 500 and topspace 50 give scalefactor
						// -4.5 and origin 450; v = 0 lands at 450.
						this.scalefactor = -( ( this.manager.DisplayRect.Height-topspace ) / Math.Abs( this.min - this.max ) );
						this.origin = -this.max * this.scalefactor;
                    }
				}
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".UpdateY";
				ErrorReport.Report( ex, location );
			}
		}
		/// <summary>
		/// get updated points positions and scalefactor plus origin of the base axis if type is _t
		/// </summary>
		private void Update_t()
		{
			String location;
			try
			{
                lock (this.manager)
				{
					// In Scope mode the window always ends at the current time and spans
					// ScopeSpan. Fit and the data ranges are not used.
					if( this.manager.Type == EPlotType.Scope )
					{
						this.maxticks = DateTime.Now.Ticks;
						this.minticks = this.maxticks - this.manager.ScopeSpan.Ticks;
					}
                    else 
                    {
                        if (this.fit)
						    this.myGetRange();
                    }
                    if (this.style.AutoGrid)
						this.autospan = this.GetAutoSpan();
                	else
						this.autospan = this.style.GridSpan;
					this.displaylimit_high = this.manager.DisplayRect.Width;
					this.displaylimit_low = this.manager.TotalTextWidthYAxis;
					// Pixels per tick of time.
					this.scalefactor = ( this.manager.DisplayRect.Width - this.manager.TotalTextWidthYAxis ) / Math.Abs( this.maxticks - this.minticks );
					this.origin = -this.minticks * this.scalefactor + this.manager.TotalTextWidthYAxis;                    
				}
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".Update_t";
				ErrorReport.Report( ex, location );
			}
		}
        /// <summary>
		/// Returns maximum text height on this scale
		/// </summary>
		/// <returns>The maximum text height in pixels</returns>
		public virtual float GetMaxTextHeight()
		{
            return this.myGetMaxTextHeightcall();
		}
		/// <summary>
		/// Get the text height if this scale is Scaletype == _x
		/// </summary>
		/// <returns>The maximum text height in pixels</returns>
		private float GetMaxTextHeightX()
		{
			if( this.style.ShowScale )
			{
                lock (this.manager)
				{
					if( this.style.Label == "" )
						return this.scalefont.GetHeight( this.manager.DpiY );
					// One line for the tick numbers, one for the label.
					return 2*this.scalefont.GetHeight( this.manager.DpiY );
				}			
			}
			return 0;
		}
		/// <summary>
		/// Get the text height if this scale is Scaletype == _t
		/// </summary>
		/// <returns>The maximum text height in pixels</returns>
		private	float GetMaxTextHeight_t()
		{
			if( this.style.ShowScale )
			{
				float lines = 2;
				// With a label, Extended reserves three lines: date, time and label.
				if( this.timeformat == ETimeFormat.Extended )
					lines = 3;
                lock (this.manager)
				{
					// Without a label, one line less: two for Extended, else one.
					if( this.style.Label == "" )
						return ( lines - 1 ) * this.scalefont.GetHeight( this.manager.DpiY );
					return lines * this.scalefont.GetHeight( this.manager.DpiY );
				}	
			}
			return 0;
		}
		/// <summary>
		/// Get the text height if this scale is Scaletype == _y
		/// </summary>
		/// <returns>The maximum text height in pixels</returns>
		private	float GetMaxTextHeightY()
		{
			// Y labels sit beside the plot, so they add no height.
			return 0;
		}
		/// <summary>
		/// Returns maximum text width on this scale
		/// </summary>
		/// <returns>The maximum text width in pixels</returns>
		public virtual float GetMaxTextWidth()
		{
			return this.myGetMaxTextWidthcall();
		}
		/// <summary>
		/// Get the text width if this scale is Scaletype == _x
		/// </summary>
		/// <returns>The maximum text width in pixels</returns>
		private	float GetMaxTextWidthX()
		{
			return 0;
		}
		/// <summary>
		/// Get the text width if this scale is Scaletype == _y
		/// </summary>
		/// <returns>The maximum text width in pixels</returns>
		private	float GetMaxTextWidthY()
		{
			if( !this.style.ShowScale )
				return 0;
			float 	maxwidth = 0;
			long 	i = 0;
			double 	textpos = 0;
			String 	Text = "";
			SizeF 	measured = new SizeF();
		
			try
			{
                lock (this.manager)
				{
					// handle strings with log scaling
					if( this.log )					
					{						
						// In log mode only the first and last decade labels are measured, and the
						// wider of the two is taken.
						int firstexponent = ( int )Math.Log10( this.min ),					
							lastexponent = ( int )Math.Log10( this.max );
						float 	firstwidth = 0,
								lastwidth = 0;
						Text = String.Format( this.textformat, Math.Pow( 10, firstexponent ) );
						measured = this.manager.GDIbuffer.Graphics.MeasureString( Text, this.scalefont );
						firstwidth = measured.Width;

						Text = String.Format( this.textformat, Math.Pow( 10, lastexponent ) );
						measured = this.manager.GDIbuffer.Graphics.MeasureString( Text, this.scalefont );
						lastwidth = measured.Width;

						if( firstwidth > lastwidth )
							maxwidth = firstwidth;
						else
							maxwidth = lastwidth;
					}
							
					else	// handle strings with lin scaling
					{				
						// The (long) cast truncates toward zero, so the first index can sit one
						// tick below min. Example: min 7.3 and distance 2 give i = 3, value 6;
						// such ticks are dropped by the display-limit test. The loop runs to max
						// plus one distance, so the tick at or just past max is included.
						i = ( long )( this.min / this.autodistance );
						// This is the same tick loop as DrawLinScale, so the measured widths match
						// the labels drawn. It needs autodistance, origin and scalefactor from the
						// last Update.
						while( i * this.autodistance <= this.max + this.autodistance )
						{
							textpos = this.origin + i * this.autodistance * this.scalefactor;
							if( textpos <= this.displaylimit_high && textpos >= this.displaylimit_low )
							{
								Text = this.GetScaleText( i );
								measured = this.manager.GDI.MeasureString( Text, this.scalefont );
								if( measured.Width > maxwidth )
									maxwidth = measured.Width;
							}
							i++;
						}	
					}
				}
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetMaxTextWidthY";
				ErrorReport.Report( ex, location );
			}

			if( this.style.Label == "" )
				return maxwidth;
			// else
			return maxwidth = maxwidth + this.scalefont.GetHeight( this.manager.DpiX );
		}
		/// <summary>
		/// Draws a single scale including text, grid and subgrid
		/// </summary>
		public virtual void DrawScale()
		{
            lock (this.manager)
			{
                // Clips drawing on the buffer to the display rectangle. The clip stays in effect
                // after this method returns.
                this.manager.GDIbuffer.Graphics.SetClip(new RectangleF(0, 0, this.manager.DisplayRect.Width, this.manager.DisplayRect.Height));
			}
			if( this.scaletype == EScaleType.t )
				this.DrawScale_t();
			else
			{
				if( this.log )
					this.DrawLogScale();
				else
					this.DrawLinScale();
			}
		}

		/* function variable calls */
		/// <summary>
		/// Returns pixel offset for the total height of all above scales
		/// </summary>
		/// <returns>pixel offset for total text height</returns>
		private double GetOffset_t()
		{
			double 	offset = 0;
			String 	location = "";
			try
			{
                lock (this.manager)
				{
					int i = 0,
						j = 0;
					// This scale must be in Scalest; the search has no other stop.
					while( this.manager.Scalest[i] != this )
					{
						i++;
					}
					// Tick text of this scale is shifted down by the summed heights of every scale
					// listed after it.
					for( j = this.manager.Scalest.Count - 1;
						j > i;
						j-- )
					{
						offset += this.manager.Scalest[j].GetMaxTextHeight();
					}
				}
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".GetOffset_t";
				ErrorReport.Report( ex, location );
			}
			return offset;
		}
		/// <summary>
		/// Returns pixel offset for the total height of all above scales
		/// </summary>
		/// <returns>pixel offset for total text height</returns>
		private double GetOffsetX()
		{
			double 	offset = 0;
			String 	location = "";
			try
			{
                lock (this.manager)
				{
					int i = 0,
						j = 0;
					// This scale must be in ScalesX; the search has no other stop.
					while( this.manager.ScalesX[i] != this )
					{
						i++;
					}
					for( j = this.manager.ScalesX.Count - 1;
						j > i;
						j-- )
					{
						offset += this.manager.ScalesX[j].GetMaxTextHeight();
					}
				}
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".GetOffsetX";
				ErrorReport.Report( ex, location );
			}
			return offset;
		}
		/// <summary>
		/// Returns pixel offset for the total width of  this scale, including the label
		/// </summary>
		/// <returns>pixel offset for total text width</returns>
		private double GetOffsetY()
		{
			double 	offset = 0;
			String 	location = "";
			try
			{
                lock (this.manager)
				{
					int i = 0,
						j = 0;
					// This scale must be in ScalesY; the search has no other stop.
					while( this.manager.ScalesY[i] != this )
					{
						i++;
					}
					for( j = this.manager.ScalesY.Count - 1;
						j > i;
						j-- )
					{
						// The widths of later Y scales plus this scale's own label height give the
						// left edge of its tick text, since GetTextPositionY uses offset as x.
						offset += this.manager.ScalesY[j].GetMaxTextWidth();
					}
					if( this.style.Label != "" )
						offset += this.scalefont.GetHeight( this.manager.DpiX );
				}
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".GetOffsetY";
				ErrorReport.Report( ex, location );
			}
			return offset;
		}
		/// <summary>
		/// Returns the correct starting point based on double pos
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <returns>The gdi+ startpoint</returns>
		private Point GetStartPoint_t( double pos )
		{		
			int posX = 0;
			try
			{
				// When pos does not fit an int, posX stays 0 and the point falls on the left edge.
				posX = Convert.ToInt32( pos );				
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetStartPoint_t";
				ErrorReport.Report( ex, location );
			}
			// all calculations in "virtual canvas"
			return new Point ( 
				this.manager.DisplayRect.Left + posX, 
				this.manager.DisplayRect.Top );
		}
		/// <summary>
		/// Returns the correct starting point based on double pos
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <returns>The gdi+ startpoint</returns>
		private Point GetStartPointX( double pos )
		{		
			int posX = 0;			
			try
			{
				posX = Convert.ToInt32( pos );
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetStartPointX";
				ErrorReport.Report( ex, location );
			}
			// all calculations in "virtual canvas"
			return new Point ( 
				this.manager.DisplayRect.Left + posX, 
				this.manager.DisplayRect.Top );
		}
		/// <summary>
		/// Returns the correct starting point based on double pos
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <returns>The gdi+ startpoint</returns>
		private Point GetStartPointY( double pos )
		{		
			int posX = 0,
				posY = 0;			
			try
			{
				posX = Convert.ToInt32( pos );
				posY = Convert.ToInt32( this.manager.TotalTextWidthYAxis );
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetStartPointY";
				ErrorReport.Report( ex, location );
			}
			// all calculations in "virtual canvas"
			return new Point ( 
				this.manager.DisplayRect.Left + posY, 
				this.manager.DisplayRect.Top + posX );
		}
		/// <summary>
		/// Returns the correct endpoint based on double pos
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <returns>The gdi+ endpoint</returns>
		private Point GetEndPoint_t( double pos )
		{		
			int posX = 0,
				posY = 0;			
			try
			{
				posX = Convert.ToInt32( pos );
				posY = Convert.ToInt32( this.manager.TotalTextHeight_tAxis  );
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetEndPoint_t";
				ErrorReport.Report( ex, location );
			}
			// all calculations in "virtual canvas"
			return new Point ( 
				this.manager.DisplayRect.Left + posX, 
				this.manager.DisplayRect.Bottom - posY );
		}
		/// <summary>
		/// Returns the correct endpoint based on double pos
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <returns>The gdi+ endpoint</returns>
		private Point GetEndPointX( double pos )
		{		
			int posX = 0,
				posY = 0;			
			try
			{
				posX = Convert.ToInt32( pos );
				posY = Convert.ToInt32( this.manager.TotalTextHeightXAxis  );
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetEndPointX";
				ErrorReport.Report( ex, location );
			}
			// all calculations in "virtual canvas"
			return new Point ( 
				this.manager.DisplayRect.Left + posX, 
				this.manager.DisplayRect.Bottom - posY  );
		}
		/// <summary>
		/// Returns the correct endpoint based on double pos
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <returns>The gdi+ endpoint</returns>
		private Point GetEndPointY( double pos )
		{		
			int posX = 0;
			try
			{
				posX = Convert.ToInt32( pos );
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetEndPointY";
				ErrorReport.Report( ex, location );
			}
			// all calculations in "virtual canvas"
			return new Point ( 
				this.manager.DisplayRect.Right,
				this.manager.DisplayRect.Top + posX );
		}	
		/// <summary>
		/// Returns the correct text drawing point
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <param name="offset">Offset pixel value in relation to all other scalepos</param>
		/// <param name="textsize">Absolute pixel value of the text</param>
		/// <returns>The Starting point for the string</returns>
		private Point GetTextPosition_t( double pos, double offset, SizeF textsize )
		{
			int posX = 0,
				textpos = 0,
				posY = 0,
				offsetY = 0;
			try
			{
				posX = Convert.ToInt32( pos );
				textpos = Convert.ToInt32( textsize.Width ) / 2;
				posY = Convert.ToInt32( this.manager.TotalTextHeight_tAxis );
				offsetY = Convert.ToInt32( offset );
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetTextPosition_t";
				ErrorReport.Report( ex, location );
			}
			return new Point( this.manager.DisplayRect.Left + posX - textpos, 
				this.manager.DisplayRect.Bottom - posY + offsetY );
		}
		/// <summary>
		/// Returns the correct text drawing point
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <param name="offset">Offset pixel value in relation to all other scalepos</param>
		/// <param name="textsize">Absolute pixel value of the text</param>
		/// <returns>The Starting point for the string</returns>
		private Point GetTextPositionX( double pos, double offset, SizeF textsize )
		{
			int posX = 0,
				textpos = 0,
				offsetY = 0,
				posY = 0;
			try
			{
				posX = Convert.ToInt32( pos );
				textpos = Convert.ToInt32( textsize.Width /2.0f );
				offsetY = Convert.ToInt32( offset );
				posY = Convert.ToInt32( this.manager.TotalTextHeightXAxis );
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetTextPositionX";
				ErrorReport.Report( ex, location );
			}
			// The text is centered horizontally on the tick and placed below the plot area, moved
			// down by offset.
			return new Point( this.manager.DisplayRect.Left + posX - textpos, 
				this.manager.DisplayRect.Bottom - posY + offsetY );
		}
		/// <summary>
		/// Returns the correct text drawing point
		/// </summary>
		/// <param name="pos">position on this axis in relation to all other scalepos</param>
		/// <param name="offset">Offset pixel value in relation to all other scalepos</param>
		/// <param name="textsize">Absolute pixel value of the text</param>
		/// <returns>The Starting point for the string</returns>
		private Point GetTextPositionY( double pos, double offset, SizeF textsize )
		{
			int posX = 0,
				posY		= 0,
				textpos2	= 0;
			
			try
			{
				posY = Convert.ToInt32( offset );
				textpos2 = Convert.ToInt32( textsize.Height / 2.0f );
				posX = Convert.ToInt32( pos );
			}
			catch( Exception ex )
			{ // Log it
				String location = this.ToString() + ".GetTextPositionY";
				ErrorReport.Report( ex, location );
			}
			// offset is the x position, and the text is centered vertically on the tick.
			return new Point( posY, this.manager.DisplayRect.Top + posX - textpos2 );
		}
		/// <summary>
		/// formats scale numbers, if type is != _t
		/// </summary>
		/// <param name="i">number</param>
		/// <returns>scale representing string</returns>
		private String GetScaleText ( Int64 i )
		{
			double	d = 1;
			try
			{
				d = Convert.ToDouble( i );
			}
			catch( OverflowException )
			{ // just ignore it
			}
			// In log mode i is the exponent. In linear mode i counts multiples of autodistance,
			// e.g. i = 3 and distance 0.5 give 1.5.
			if( this.log )
				return String.Format( this.textformat, Math.Pow( 10, d ) );
			// else
			return String.Format( this.textformat, d * this.autodistance );
		}
		/// <summary>
		/// draws a scale if type = _t
		/// </summary>
		private void DrawScale_t() 
		{
			double 	offset = this.myGetOffset();
			double	pos1 = 0;
			double	sub_pos = 0;
			int	i = 0;
			String Text = "";
			SizeF	measured = new SizeF();
            Point	Textpos;
			Pen 	grid = new Pen( style.Gridcolor, 1 );
            grid.DashStyle = (System.Drawing.Drawing2D.DashStyle)this.style.Gridlinestyle;			
			Color	subgridcolor = new Color();
			byte	alpha = this.style.Gridcolor.A;
			// The subgrid uses a quarter of the grid alpha. Example: alpha 255 gives 63.
			subgridcolor = Color.FromArgb( alpha / 4, this.style.Gridcolor );			
			Pen 	subgrid = new Pen( subgridcolor, 1 );			
            long	Range;
			int 	j = 0;
			DateTime timetext;
			String	location = "";
			SolidBrush	textbrush = new SolidBrush( this.style.TextColor );
			try
			{
                lock (this.manager)
				{
					pos1 = 0;
					i = 0;
					Range = this.maxticks - this.minticks;
					// Stops early once PaintingEnabled turns false.
					while( i * this.autospan.Ticks < Range && this.manager.PaintingEnabled )
					{
						// Positions are counted from minticks, not from origin. Tick i sits i
						// spans past the range start, shifted right by the Y text width.
						pos1 = i * this.autospan.Ticks * this.scalefactor + this.manager.TotalTextWidthYAxis;
						if( this.style.SubGrid )
						{
							// The span is split into five steps. j = 0 falls on the main grid line
							// itself.
							for( j = 0; j < 5; j++ ) 
							{ // draw subgrid lines
								sub_pos = pos1 + j * this.autospan.Ticks/5 * this.scalefactor;
								if( sub_pos <= this.displaylimit_high && sub_pos >= this.displaylimit_low )
									this.manager.GDIbuffer.Graphics.DrawLine( subgrid, 
										this.myGetStartPoint( sub_pos ),
										this.myGetEndPoint( sub_pos ) );
							} 
						}
						if( pos1 <= this.displaylimit_high && pos1 >= this.displaylimit_low )
						{ // either draw grid line	
							if( this.style.ShowGrid )
								this.manager.GDIbuffer.Graphics.DrawLine( grid, 
									this.myGetStartPoint( pos1 ),
									this.myGetEndPoint( pos1 ) );
							
							// Labels count from minticks exactly, so tick times are not rounded to
							// span boundaries.
							timetext = new DateTime(this.minticks + (i * this.autospan.Ticks));
							Text = this.GetScaleText_t( timetext );
							if( this.style.ShowScale )
							{
								measured = this.manager.GDIbuffer.Graphics.MeasureString( Text, this.scalefont );
								Textpos = this.myGetTextPosition( pos1, offset, measured );
								this.manager.GDIbuffer.Graphics.DrawString( Text, this.scalefont, 
									textbrush, Textpos );
							}
						}
						i++;
					}				
					//and finally scale this.Label
					if( this.style.ShowScale )
						this.myDrawAxisLabel( offset );
				}
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".DrawScale_t";
				ErrorReport.Report( ex, location );
			}
			finally
			{
				grid.Dispose();
				subgrid.Dispose();
				textbrush.Dispose();
			}
		}
		/// <summary>
		/// Returns a scale string, if type = _t
		/// </summary>
		/// <param name="t">The scale tick to be formatted</param>
		/// <returns>The string representing this scale tick</returns>
		private String GetScaleText_t( DateTime t )
		{
			String	Text = "";
			if( timeformat == ETimeFormat.Extended )
			{
				// Extended gives two lines, date then time, which GetMaxTextHeight_t and
				// DrawAxisLabel_t allow for.
				Text = t.ToString( Resources.TimeFormatExt_DatePart ) + "\n" + 
					t.ToString( Resources.TimeFormatExt_TimePart );
			}
			else
				Text = t.ToString( this.textformat );
			return Text;
		}
		/// <summary>
		/// Returns unit and scale text, if type = _t
		/// </summary>
		/// <param name="offset">pixel offset measurement of all above scales</param>
		private void DrawAxisLabel_t( double offset )
		{			
			int offset2 = 0,
				textpos = 0,
				offsetX = 0, 
				offset3 = 0,
                posY = 0;
			SizeF measured = new SizeF();
			Point Textpos = new Point();
			try
			{
				offset2 = Convert.ToInt32( offset );
                lock (this.manager)
                {
                    if (this.timeformat == ETimeFormat.Extended)
                        offset3 = Convert.ToInt32(2*this.scalefont.GetHeight(this.manager.DpiY));
                    else
                        offset3 = Convert.ToInt32(this.scalefont.GetHeight(this.manager.DpiY));
				
					measured = this.manager.GDIbuffer.Graphics.MeasureString( this.style.Label, this.scalefont );
					textpos = Convert.ToInt32( measured.Width ) / 2;
					offsetX = Convert.ToInt32( this.manager.TotalTextWidthYAxis ) / 2;
					posY	= Convert.ToInt32( this.manager.TotalTextHeight_tAxis );				
					// The label is centered under the plot area, shifted by half the Y text width.
					// It sits below one line of tick text, or two for Extended, plus the offset of
					// later scales.
					Textpos = new Point( this.manager.DisplayRect.Width / 2 - textpos + offsetX,
						this.manager.DisplayRect.Bottom - posY + offset3 + offset2);
					this.manager.GDIbuffer.Graphics.DrawString( this.style.Label, this.scalefont,
						new SolidBrush( this.style.TextColor ), Textpos );
                }
			}
			catch( OverflowException )
			{ // just ignore it
			}
		}
		/// <summary>
		/// Returns unit and scale text, if type = _x
		/// </summary>
		/// <param name="offset">pixel offset measurement of all above scales</param>
		private void DrawAxisLabelX( double offset )
		{			
			try
			{
				int	offset2 = 0,
					textpos = 0,
					offsetX = 0, 
					offset3 = 0,
					posY = 0;
				SizeF measured = this.manager.GDIbuffer.Graphics.MeasureString( this.style.Label, this.scalefont );
				offset2 = Convert.ToInt32( offset );
				textpos = Convert.ToInt32( measured.Width ) / 2;
				offsetX = Convert.ToInt32( this.manager.TotalTextWidthYAxis ) / 2;
				posY	= Convert.ToInt32( this.manager.TotalTextHeightXAxis );
				offset3 = Convert.ToInt32( this.scalefont.GetHeight( this.manager.DpiY ) );
				Point Textpos = new Point( this.manager.DisplayRect.Width / 2 - textpos + offsetX, 
					this.manager.DisplayRect.Bottom - posY + offset3 + offset2);
				this.manager.GDIbuffer.Graphics.DrawString( this.style.Label, this.scalefont, 
					new SolidBrush( this.style.TextColor ), Textpos );
			}
			catch( OverflowException )
			{ // just ignore it
			}
		}
		/// <summary>
		/// Returns unit and scale text, if type = _y
		/// </summary>
		/// <param name="offset">pixel offset measurement of all above scales</param>
		private void DrawAxisLabelY( double offset )
		{			
            lock (this.manager)
			{
				SizeF	measured = this.manager.GDIbuffer.Graphics.MeasureString( this.style.Label, this.scalefont );
				// Rotating by -90 degrees makes the label read bottom to top. In rotated
				// coordinates the first argument runs along negative screen Y, hence the negated
				// height. ResetTransform returns to identity so later drawing is not rotated.
				this.manager.GDIbuffer.Graphics.RotateTransform( -90.0f );
				this.manager.GDIbuffer.Graphics.DrawString( this.style.Label, this.scalefont,
					new SolidBrush( this.style.TextColor ), 
					-this.manager.DisplayRect.Height/2f -  measured.Width / 2f +  this.manager.TotalTextHeightXAxis/2f, 
					(float) offset - this.scalefont.GetHeight( this.manager.DpiX ) );
				this.manager.GDIbuffer.Graphics.ResetTransform(); 
			}
		}	
		/// <summary>
		///	Draws a linear scale if type != _t and this.log == false 
		/// </summary>
		private void DrawLinScale() 
		{
			double 	offset = this.myGetOffset();
			double	pos1 = 0;
			long 	i = 0;					
			double	sub_pos = 0;
			String	Text = "";
			SizeF	measured = new SizeF();
			Pen 	grid = new Pen( style.Gridcolor, 1 );
			Color	subgridcolor;
			byte	alpha = this.style.Gridcolor.A;
			subgridcolor = Color.FromArgb( alpha / 4, this.style.Gridcolor );			
			Pen 	subgrid = new Pen( subgridcolor, 1 );
			grid.DashStyle = (System.Drawing.Drawing2D.DashStyle)this.style.Gridlinestyle;			
			Point	Textpos;
			String 	location;
			SolidBrush	textbrush = new SolidBrush( this.style.TextColor );
			try
			{
                lock (this.manager)
				{
					// Same start index and stop rule as GetMaxTextWidthY: ticks below min or past
					// max fall outside the display limits and are skipped.
					i = ( long )( this.min / this.autodistance );
					while( i * this.autodistance <= this.max + this.autodistance
						&& this.manager.PaintingEnabled )
					{
						pos1 = this.origin + i * this.autodistance * this.scalefactor;
						if( this.style.SubGrid )
						{
							// Four subgrid lines are drawn before each main tick, between it and
							// the previous tick. Example: distance 10 puts them 8, 6, 4 and 2
							// units below the tick.
							for( int j = 4; j > 0; j-- ) 
							{ // draw subgrid lines
								sub_pos = pos1 - j * this.autodistance/5 * this.scalefactor;
								if( sub_pos <= this.displaylimit_high && sub_pos >= this.displaylimit_low )
									this.manager.GDIbuffer.Graphics.DrawLine( subgrid, 
										this.myGetStartPoint( sub_pos ),
										this.myGetEndPoint( sub_pos ) );
							} 
						}
						if( pos1 <= this.displaylimit_high && pos1 >= this.displaylimit_low )
						{ // either draw grid line
							if( this.style.ShowGrid )
								this.manager.GDIbuffer.Graphics.DrawLine( grid, 
									this.myGetStartPoint( pos1 ),
									this.myGetEndPoint( pos1 ) );
							if( this.style.ShowScale )
							{
								Text = this.GetScaleText( i );
								measured = this.manager.GDIbuffer.Graphics.MeasureString( Text, this.scalefont );
								Textpos = this.myGetTextPosition( pos1, offset, measured );
								this.manager.GDIbuffer.Graphics.DrawString( Text, this.scalefont, 
									textbrush, Textpos );
							}
						}
						i++;
					}	
					//and finally scale this.Label
					if( this.style.ShowScale )
						this.myDrawAxisLabel( offset );
				}
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".DrawLinScale";
				ErrorReport.Report( ex, location );
			}
			finally
			{
				grid.Dispose();
				subgrid.Dispose();
				textbrush.Dispose();
			}
		}

		/// <summary>
		/// Draws a logarithmic scale if type != _t and this.log == true 
		/// </summary>
		private void DrawLogScale()
		{
			double 	offset = this.myGetOffset();
			double	pos1 = 0;
			String	Text = "";
			SizeF	measured = new SizeF();
			Pen 	grid = null;
			Color	subgridcolor;
			byte alpha;
			Pen		subgrid = null;
			Point	Textpos;
			String	location;
			SolidBrush	textbrush = new SolidBrush( this.style.TextColor );
			try
			{
                lock (this.manager)
				{
					grid = new Pen( style.Gridcolor, 1 );
					grid.DashStyle = (System.Drawing.Drawing2D.DashStyle)this.style.Gridlinestyle;
					subgridcolor = new Color();
					alpha = this.style.Gridcolor.A;
					subgridcolor = Color.FromArgb( alpha / 4, this.style.Gridcolor );
					subgrid = new Pen( subgridcolor, 1 );
					// The first decade is the one that holds min, e.g. 10^-2 for 0.05, so its
					// subgrid lines show. i is the decade exponent, which GetScaleText turns into 10^i.
					for( int i = ( int )Math.Floor( Math.Log10( this.min ) );
						i <= ( int )Math.Log10( this.max );
						i++ )
					{				
						if( this.style.SubGrid )
						{
							for( int j = 1;
								j <= 9; j++ )
							{
								// j = 1..9 marks j * 10^i; j = 1 coincides with the main decade
								// line. Subgrid lines here appear only when ShowGrid is set as
								// well.
								pos1 = this.origin - ( Math.Log10( j * ( Math.Pow( 10,
									i ) ) ) ) * this.scalefactor;
								//grid line
								if( this.style.ShowGrid )
								{
									if( pos1 <= this.displaylimit_high && pos1 >= this.displaylimit_low )
									{
										this.manager.GDIbuffer.Graphics.DrawLine( subgrid, 
											this.myGetStartPoint( pos1 ),
											this.myGetEndPoint( pos1 ) );
									}
								}
							}
						}
						//main grid
						pos1 = this.origin - ( i * this.scalefactor );
						if( pos1 <= this.displaylimit_high && pos1 >= this.displaylimit_low )
						{
							//grid line
							if( this.style.ShowGrid )
								this.manager.GDIbuffer.Graphics.DrawLine( grid, 
									this.myGetStartPoint( pos1 ),
									this.myGetEndPoint( pos1 ) );
							//no grid but if required, text only
							if( this.style.ShowScale )
							{
								Text = this.GetScaleText( i );
								measured = this.manager.GDIbuffer.Graphics.MeasureString( Text, this.scalefont );
								Textpos = this.myGetTextPosition( pos1, offset, measured );
								this.manager.GDIbuffer.Graphics.DrawString( Text, this.scalefont, 
									textbrush, Textpos );
							}
						}		
					}
					//and finally scale this.Label
					if( this.style.ShowScale )
						this.myDrawAxisLabel( offset );
				}
			}
			catch( OverflowException )
			{ // just ignore it
			}
			catch( Exception ex )
			{ // Log it
				location = this.ToString() + ".DrawLogScale";
				ErrorReport.Report( ex, location );
			}
			finally
			{
				if( grid != null ) grid.Dispose();
				if( subgrid != null ) subgrid.Dispose();
				textbrush.Dispose();
			}
		}

		/// <summary>
		/// Send a notification to this scales plot manager, if this has been modified
		/// </summary>
		/// <returns>0 if event was fired or -1 if no subscriber exists or an error occured during execution</returns>
		private int FireEvent()
		{
			// modifyscaleevent is null when nobody has subscribed, including after deserialization,
			// since it is NonSerialized. If one handler throws, the remaining handlers are not
			// called; the error is reported and -1 returned.
			if( this.modifyscaleevent != null )
			{
				try
				{
					ScaleEvent e = new ScaleEvent( EScaleEventType.Scaling );
					this.modifyscaleevent( this, e );
					return 0;
				}
				catch( Exception ex )
				{ // Log it
					String location = this.ToString() + ".FireEvent";
					ErrorReport.Report( ex, location );
					return -1;
				}
			}
			return -1;
		}
		/// <summary>
		/// Send a notification to this scales ScaleStyle Modifier and its plot manager, if this has been modified
		/// </summary>
		/// <param name="sender">An object representing the parent scale</param>
		/// <param name="e">Not required for anything at the moment</param>
		private void OnModifyScaleStyle( object sender, EventArgs e )
		{			
			// Sets the field directly, not through Modified, so subscribers get only the Style
			// event and no extra Scaling event.
			this.modified = true;
			if( this.modifyscaleevent != null )
			{
				try
				{
					ScaleEvent e2 = new ScaleEvent( EScaleEventType.Style );
					this.modifyscaleevent( this, e2 );
				}
				catch( Exception ex )
				{ // Log it
					String location = this.ToString() + ".OnModifyScaleStyle";
					ErrorReport.Report( ex, location );
				}
			}
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~Scale()
		{
			this.Dispose();
		}
		/// <summary>
		/// Destruction method
		/// </summary>
		public void Dispose()
		{
			if( !this.disposed )
			{
				if( this.style != null )
					( ( ScaleStyle ) this.style ).Dispose();
				this.disposed = true;
			}
			// Runs on every Dispose, so the finalizer is not run later. The disposed flag makes
			// repeat calls do only this.
			GC.SuppressFinalize( this );
		}
        /// <summary>
        /// Updates this objects internals to draw it.
        /// </summary>
		public virtual void Update()
		{
			this.myUpdatecall();
		}
		/// <summary>
		/// Helper function to take over font and colors from the manager's parent control
		/// </summary>
		private void SetDefaultStyle()
		{
			// The font goes straight into the field without an event. The color sets go through
			// the style and so reach OnModifyScaleStyle.
			this.scalefont = this.manager.Parent.TextFont;
			this.Style.TextColor = this.manager.Parent.TextColor;
			this.Style.Gridcolor = this.manager.Parent.TextColor;
		}
        /// <summary>
        /// AutoGrid calculation, returns scale section distance
        /// </summary>
        /// <returns>Scaling value - distance between scale lines</returns> 
        private double GetAutoDistance()
        {
            int n = 0;
            double Distance = 0.1;
            double fraction = 0;
            double scaling = 0;
            double range = Math.Abs(this.max - this.min);
            try
            {
                // Examples: range 250 gives n = 2 and fraction 0.398, below log10(5) = 0.699, so
                // the distance is 50. Range 800 gives 100, range 3 gives 0.5, and range 0.2 gives
                // n = -1 and 0.05.
                scaling = Math.Log10(range);    
                n = ( int ) Math.Floor( scaling );                
                fraction = scaling - n;

                if( n > 0 )
                { // big numbers
                    if( fraction == 0 )
                        Distance = Math.Pow( 10, n - 1 );
                    if ( fraction < Math.Log10( 5 ) )
                        Distance = Math.Pow( 10, n ) / 2;
                    else
                        Distance = Math.Pow( 10, n );
                }
                else
                { // small numbers 
                    if( fraction == 0 )
                        Distance = Math.Pow( 10, n - 1 ) / 2;
                    if( fraction < Math.Log10( 0.5 ) )
                        Distance = Math.Pow( 10, n );
                    else
                        Distance = Math.Pow( 10, n ) / 2;
                }				
            }
            catch( Exception ex )
            { // Log it
                String location = this.ToString() + ".GetAutoDistance";
                ErrorReport.Report( ex, location );
            }
            return Distance;
        }
		/// <summary>
		/// AutoSpan calculation, returns scale section span
		/// </summary>
		/// <returns>TimeSpan value - time span between scale lines</returns>
		private TimeSpan GetAutoSpan()
		{
			TimeSpan span = MinimumSpan;
			try
			{
				// Integer division of ticks. Example: 2 s (20,000,000 ticks) over 4 sections gives
				// 500 ms.
				span = new TimeSpan(( maxticks - minticks )/autospansections );
            }
            catch (Exception ex)
            {
				string loc = this.ToString() + ".GetAutoSpan";
				ErrorReport.Report( ex, loc );
            }
            return span;
        }

		private delegate void DrawAxisLabel( double offset );
		private delegate Point GetEndPoint( double pos );
		private delegate float GetMaxTextHeightcall();
		private delegate float GetMaxTextWidthcall();
		private delegate double GetOffset();
		private delegate void GetRanges();
		private delegate Point GetStartPoint( double pos );
		private delegate Point GetTextPosition( double pos, double offset, SizeF textsize );
		private delegate void Updatecall();
	} // eof
}
