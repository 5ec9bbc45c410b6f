using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BelneFen
{
    /// <summary>
    /// <para>
    /// The Plot class represents a plottable graphical object. Concrete classes
    /// can be derived from this class.
    /// </para>
    /// <para>
    /// A graphical representation requires a data object as well as two 
    /// scales (horizontal and vertical). This class and its event model demands
    /// that both components implement the IDataStore and IScale interfaces.
    /// </para> 
    /// <para>
    /// A data object implementing the IDataStore interface can be passed to the class
    /// by using the provided Data property. For example, there is a DataStore class
    /// that implements IDataStore.
    /// </para>
    /// <para>
    /// The PlotManager class provides container capabilities for all kinds of
    /// plottable graphic objects, which have to share the same scales, though.
    /// The plot manager manages a list collecting plottable objects, scales as
    /// well as their styles.
    /// </para>
    /// <para>
    /// Further developments of the class could incorporate defining new plot 
    /// styles.
    /// </para>
    /// </summary>
    [Serializable]
    public class Plot : IPlot, IDisposable
    {
        #region Delegates
        private delegate int GetXData(int i);       // delegate used in conjuntion with GetXDataLog or GetXDataLin methods
        private delegate int GetYData(int i);       // delegate used in conjuntion with GetYDataLog or GetYDataLin methods
        #endregion
        #region Events
        /// <summary>
        /// Event to handle changes in the class
        /// </summary>
        public event ModifyPlotEventHandler myModifyPlotEvent
        {
            // Synchronized on an instance accessor locks this Plot, so concurrent add and remove
            // calls cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                modifyplotevent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                modifyplotevent -= value;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Stride of the paint loops: 1 visits every tupel, 3 every third from startindex.
        /// </summary>
        public int Speed
        {
            get
            {
                return speed;
            }
            set
            {
                // Values below 1 are ignored and the previous stride is kept.
                if (value > 0)
                    speed = value;
            }
        }
        #region Data
        /// <summary>
        /// Setting the data store the plot shall be attached to.
        /// </summary>
        public IDataStore Data
        {
            get
            {
                return data;
            }
            set
            {
                data.myModifyDataEvent -= new ModifyDataEventHandler(OnModifyData);
                data = value;
                // The handler is attached before firing, so later changes in the new store also
                // mark the plot modified.
                data.myModifyDataEvent += new ModifyDataEventHandler(OnModifyData);
                modified = true;
                FireEvent();
            }
        }
        #endregion
        #region Name
        /// <summary>
        /// Setting the plot name, thereby checks the name first, if it is
        /// already used by another plot.
        /// </summary>
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                // A name already used by any plot in the manager is rejected silently: no
                // exception, no event, and the name stays unchanged. The comparison is
                // case-sensitive.
                if (value != name)
                {
                    for (int i = 0; i < manager.Plots.Count; i++)
                    {
                        string tmpname = manager.Plots[i].Name;
                        if (tmpname == value) return;
                    }
                    name = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        #endregion
        #region Show Plot
        private bool showplot = true;
        /// <summary>
        /// Setting indicating that the attached data shall be shown, i.e. drawed or not.
        /// </summary>
        public bool Showplot
        {
            get
            {
                return showplot;
            }
            set
            {
                // An unchanged value returns early, so no redraw event is raised.
                if (value == showplot) return;
                showplot = value;
                modified = true;
                FireEvent();
            }
        }
        #endregion
        #region Modified
        /// <summary>
        /// Starts true so the first Paint draws instead of copying an empty buffer.
        /// </summary>
        private bool modified = true;
        /// <summary>
        /// It is used as a flag indicating whether the data/scale objects have been
        /// modified.
        /// </summary>
        public bool Modified
        {
            get
            {
                return modified;
            }
            // Setting it false from outside makes the next Paint copy the cached bitmap without
            // redrawing.
            set
            {
                modified = value;
            }
        }
        #endregion
        #region PlotStyle
        /// <summary>
        /// Setting the plot style for specifying how the data shall be visualized.
        /// </summary>
        public IPlotStyle PlotStyle
        {
            get
            {
                return plotStyle;
            }
            set
            {
                plotStyle = value;
            }
        }
        #endregion
        #region ScaleX
        /// <summary>
        /// Setting the X-axis-scale object.
        /// </summary>
        public IScale ScaleX
        {
            get
            {
                return scaleX;
            }
            set
            {
                // Detach from the old scale first so its changes stop reaching this plot. A new
                // delegate instance removes the old one because delegates compare equal by target
                // and method.
                if (scaleX != null)
                    scaleX.ModifyScaleEvent -= new ModifyScaleEventHandler(OnModifyScale);
                scaleX = value;
                // The value must not be null, since the subscription dereferences it.
                scaleX.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
                modified = true;
                FireEvent();
            }
        }
        #endregion
        #region ScaleY
        /// <summary>
        /// Setting the Y-axis-scale object.
        /// </summary>
        public IScale ScaleY
        {
            get
            {
                return scaleY;
            }
            set
            {
                // Same detach-then-attach order as ScaleX.
                if (scaleY != null)
                    scaleY.ModifyScaleEvent -= new ModifyScaleEventHandler(OnModifyScale);
                scaleY = value;
                scaleY.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
                modified = true;
                FireEvent();
            }
        }
        #endregion
        #region Scale_t
        /// <summary>
        /// Setting the time axis-scale object.
        /// </summary>
        public IScale Scale_t
        {
            get
            {
                return scale_t;
            }
            set
            {
                // Same detach-then-attach order as ScaleX.
                if (scale_t != null)
                    scale_t.ModifyScaleEvent -= new ModifyScaleEventHandler(OnModifyScale);
                scale_t = value;
                scale_t.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
                modified = true;
                FireEvent();
            }
        }
        #endregion
        #endregion
        #region Fields
        /// <summary>
        /// Incremented per construction and decremented in Dispose. It also supplies the numeric
        /// suffix of default plot names.
        /// </summary>
        public static int objectcount = 0;       // static object count used by plot manager

        /// <summary>
        /// Not serialized: after deserialization the event, manager, bitmaps, graphics and path are
        /// null until assigned again.
        /// </summary>
        [NonSerialized]
        private ModifyPlotEventHandler modifyplotevent; // to report changes of the plot object

		/// <summary>
		/// Chosen again on every modified Paint from the scale's Log flag. PaintPlot and
		/// PaintPlot_t rely on Paint having set them first.
		/// </summary>
		private GetXData myGetX;                // delegate for getting the X data
		private GetYData myGetY;                // delegate for getting the Y data

        private IDataStore data;                 // data object attached to the plot
        private string name;                    // name of the plot

        private IPlotStyle plotStyle;            // style of the plot
        private IScale scaleX;                   // horizontal scale
        private IScale scaleY;                   // vertical scale
        private IScale scale_t;                  // time scale

        [NonSerialized]
        private IPlotManager manager;            // container the plot resides in       

        [NonSerialized]
        private Bitmap mybitmap;                // bitmap for the actual view, the object is drawn to
        [NonSerialized]
        private Graphics tmpgraphics;           // Graphics object used for drawing on it

        /// <summary>
        /// Inclusive bounds into TupelList, recomputed on every modified Paint.
        /// </summary>
        private int startindex = 0;                 // start index used for optimized plotting
        private int stopindex = 0;                  // stop index used for optimized plotting

        [NonSerialized]
        private GraphicsPath mypath;            // Path for drawing in manual mode
        [NonSerialized]
        private Bitmap marker;                  // Bitmap used for markers

        private bool disposed = false; // to detect redundant calls
        private int speed = 1;
        #endregion
        #region Constructors
        /// <summary>
        /// Default class constructor.
        /// </summary>
        public Plot(IPlotManager manager)
        {
            // set properties
            this.manager = manager;
            // The manager must hold at least one scale in each list, and the first entries must be
            // Scale instances or the cast throws.
            scaleX = (Scale)manager.ScalesX[0];
            scaleY = (Scale)manager.ScalesY[0];
            scale_t = (Scale)manager.Scalest[0];

            data = new DataStore();
            this.mypath = new GraphicsPath();

            // initialize fields
            name = Properties.Resources.DefaultPlotName + objectcount.ToString();
            // The default name above used the count before this increment, so with objectcount 0
            // the plot gets suffix 0 and the next one 1.
            objectcount++;
            plotStyle = new PlotStyle();

            //register event handlers
            data.myModifyDataEvent += new ModifyDataEventHandler(OnModifyData);
            plotStyle.PlotStyleEvent += new ModifyPlotStyleEventHandler(OnModifyPlotStyle);
            scaleX.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
            scaleY.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
            scale_t.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);

            // The bitmap covers the whole display. A zero width or height makes the Bitmap
            // constructor throw ArgumentException.
            mybitmap = new Bitmap(this.manager.DisplayRect.Width, this.manager.DisplayRect.Height);
            mybitmap.SetResolution(manager.DpiX, manager.DpiY);
            tmpgraphics = Graphics.FromImage(mybitmap); 

        }
        /// <summary>
        /// Copy constructor creating a deep copy of plot source attaching it to
        /// manager. This constructor will be used by the plot manager for copying 
        /// plots.
        /// </summary>
        /// <param name="source">Source plot to be copied.</param>
        /// <param name="manager">Container.</param>
        public Plot(IPlotManager manager, IPlot source)
            : this(manager)
        {
            objectcount++;

            // prevent fireing events due to creation of plot
            data.myModifyDataEvent -= new ModifyDataEventHandler(OnModifyData);
            // The store and style made by the chained constructor are replaced below; detaching
            // from both first stops them holding a reference back to this plot.
            plotStyle.PlotStyleEvent -= new ModifyPlotStyleEventHandler(OnModifyPlotStyle);

            // Scales are not taken from source; the copy keeps the manager's first scales set by
            // the chained constructor. A null source store gives an empty one.
            if (source.Data != null)
                data = new DataStore(source.Data);
            else
                data = new DataStore();
            name = source.Name;
            plotStyle = new PlotStyle(source.PlotStyle);

            data.myModifyDataEvent += new ModifyDataEventHandler(OnModifyData);
            plotStyle.PlotStyleEvent += new ModifyPlotStyleEventHandler(OnModifyPlotStyle);
        }
        /// <summary>
        /// Constructor passing the data store to the class.
        /// </summary>
        /// <param name="store">Data object</param>
        public Plot(IPlotManager manager, IDataStore store)
            : this(manager)
        {      
            data.myModifyDataEvent -= new ModifyDataEventHandler(OnModifyData);
            data = new DataStore(store);
            data.myModifyDataEvent += new ModifyDataEventHandler(OnModifyData);
        }
        /// <summary>
        /// Constructor passing the plot name.
        /// </summary>
        /// <param name="plotname">Name of the plot</param>
        public Plot(IPlotManager manager, String plotname)
            : this(manager)
        {
            name = plotname;
        }
        /// <summary>
        /// Constructor passing the data store and plot name.
        /// </summary>
        /// <param name="store">Data object</param>
        /// <param name="plotname">Name of the plot</param>
        public Plot(IPlotManager manager, IDataStore store, String plotname)
            : this(manager, store)
        {
            name = plotname;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Paints the attached data object to a buffer. Before drawing, the method
        /// checks for modifications. If nothing was modified, the method only
        /// copies the buffer.
        /// </summary>
        /// <returns></returns>
        public virtual int Paint()
        {
            // Return codes: 1 when hidden, 0 when drawn or copied, -1 when data is empty, nothing
            // could be drawn, or a failure occurred.
            if (!showplot)
                return 1;
            else
            {
                int rc = -1;
                string s;
                try
                {
                    // Monitor locks are reentrant, so the nested locks on TupelList in GetIndex
                    // and GetTimeIndex on this thread do not block.
                    lock (data.TupelList)		// we have to lock the data pipe since serialization could take
                    // place
                    {
                        if (modified)
                        {						//just setting plot position or size does not set modified flag	
                            // Returning here leaves modified true, so the next call tries again
                            // once data has arrived.
                            if (data.TupelList.Count == 0)
                                return -1;
                            // Cleared before drawing, so a change made while this plot is drawn
                            // leaves modified set for the next paint.
                            modified = false;

                            data.DeletingEnabled = false;		// TupelList has to be accessed while drawing data
									
							// clear buffer
                            tmpgraphics.Clear(manager.ManagerColor);

                            // get the index array limits for drawing
                            if (manager.Optimize)
                            {
                                // Narrows drawing to the tupels inside the visible range; without
                                // it the whole list from 0 to Count - 1 is drawn.
                                SetArrayLimits();
                            }
                            else
                            {
                                startindex = 0;
                                stopindex = data.TupelList.Count - 1;
                            }

							// switch plot type
                            switch (manager.Type)
                            {
                                case EPlotType.YX:
                                    if (scaleX.Log)							// logarithmic plot
                                        myGetX = new GetXData(GetXDataLog);
                                    else									// linear plot
                                        myGetX = new GetXData(GetXDataLin);

                                    if (scaleY.Log)
                                        myGetY = new GetYData(GetYDataLog);
                                    else
                                        myGetY = new GetYData(GetYDataLin);
									// get data for drawing
                                    rc = PaintPlot();					
                                    break;
                                // Yt and Scope put time on the horizontal axis, so only the Y
                                // delegate is chosen here and myGetX keeps whatever an earlier YX
                                // pass set.
                                case EPlotType.Yt:
                                    if (scaleY.Log)
                                        myGetY = new GetYData(GetYDataLog);
                                    else
                                        myGetY = new GetYData(GetYDataLin);
                                    rc = PaintPlot_t();
                                    break;
                                case EPlotType.Scope:
                                    if (scaleY.Log)
                                        myGetY = new GetYData(GetYDataLog);
                                    else
                                        myGetY = new GetYData(GetYDataLin);
                                    rc = PaintPlot_t();
                                    break;
                            }
                            data.DeletingEnabled = true;
                        }
                        else			// data and scales unmodified, copy buffer
                        {
                            // under the plot-area clip that a drawn plot sets
                            lock (manager) manager.GDIbuffer.Graphics.SetClip(new RectangleF(manager.TotalTextWidthYAxis, 0,
                                manager.DisplayRect.Width - manager.TotalTextWidthYAxis, manager.DisplayRect.Height -
                                (manager.Type == EPlotType.YX ? manager.TotalTextHeightXAxis : manager.TotalTextHeight_tAxis)));
                            manager.GDIbuffer.Graphics.DrawImage(mybitmap, 0, 0);
                            rc = 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed pass is retried on the next call.
                    modified = true;
                    s = ToString() + ".Paint";
                    ErrorReport.Report(e, s);
                }
                return rc;
            }
        }
        /// <summary>
        /// Generalized function for drawing plots whithin a YX-display. To avoid rounding
        /// errors only one [x;y]-grid coordinate per data tupel is calculated. Depending
        /// on the chosen line-style this coordinate is either connected to its predecessor
        /// (all line styles except for "NoLine") or not. These operations
        /// are performed into a Path (which can be graphically smoothed). Next, the Path is 
        /// drawn to a temporay Bitmap. In a third step the content of the temporary 
        /// Bitmap is drawn to the GDI buffer using its own Graphics-object. 
        /// </summary>
        /// <returns>0</returns>
        private int PaintPlot()
        {
            int xNew = 0;								//new x coordinate
            int xNext = 0;								//next x coordinate
            int yNew = 0;								//new y coordinate
            int yNext = 0;								//next y coordinate
            int index = 0;				                //array counter

            Pen pen = null, pen2 = null;							//used for markers and lines
            string s;
            try
            {
                // Locking the manager serialises use of its shared buffer and clip with other code
                // that locks the manager. Clip example: a display of 800 by 600 with Y text width
                // 50 and X text height 30 gives a clip at x 50, y 0, width 750, height 570.
                lock(manager)
                {
                    // set clip rectangle so as not to overwrite the axes
                    manager.GDIbuffer.Graphics.SetClip(
                        new RectangleF(manager.TotalTextWidthYAxis,0,manager.DisplayRect.Width-manager.TotalTextWidthYAxis,
                        manager.DisplayRect.Height-manager.TotalTextHeightXAxis));

                    // create pens for drawing
                    pen = new Pen(plotStyle.LineColor, plotStyle.LineWidth);
                    // The cast maps ELineStyle to DashStyle by numeric value, so the two enums
                    // must stay aligned.
                    pen.DashStyle = (DashStyle)plotStyle.LineStyle;	//when specifying dashed
                    //line

                    pen2 = new Pen(plotStyle.MarkerColor);

                    // clear Bitmap to draw to
                    tmpgraphics.Clear(Color.Transparent);

                    // clear drawing path
                    mypath.Reset();

                    //print MarkerPlot - only dots in k-mode
                    if (plotStyle.LineStyle == ELineStyle.NoLine)
                    {
                        // The marker bitmap is built even when MarkerType is None; that case then
                        // returns -1 without drawing.
                        MakeMarker();		//sets a Bitmap

                        if (plotStyle.MarkerType != EMarkerType.None)
                        {
                            index = startindex;
                            // A marker needs no neighbour, so the bound includes stopindex.
                            // Clearing PaintingEnabled ends the loop early.
                            while ((index <= stopindex) && manager.PaintingEnabled)
                            {
                                yNew = myGetY(index);
                                xNew = myGetX(index);
                                // Centres the marker: MarkerSize 9 gives an offset of 4 by integer
                                // division.
                                tmpgraphics.DrawImage(marker, xNew - plotStyle.MarkerSize / 2,
                                                      yNew - plotStyle.MarkerSize / 2);
                                index += speed;
                            }
                        }
                        else
                            return -1;
                    }
                    //print usual plot
                    else
                    {
                        //print all lines except dots
                        if (plotStyle.MarkerType != EMarkerType.None)
                        {
                            MakeMarker();
                            index = startindex;
                            // Each step also reads index + 1, so the loop stops before stopindex.
                            while ((index < stopindex) && manager.PaintingEnabled)
                            {
                                yNew = myGetY(index);
                                xNew = myGetX(index);

                                // xNext and yNext hold the following point, the end of this segment.
                                yNext = myGetY(index + 1);
                                xNext = myGetX(index + 1);

                                tmpgraphics.DrawImage(marker, xNew - plotStyle.MarkerSize / 2,
                                yNew - plotStyle.MarkerSize / 2);

                                mypath.AddLine(xNew, yNew, xNext, yNext);
                                index += speed;
                            }

                            tmpgraphics.DrawPath(pen, mypath);
                            // The loop marks only segment starts; this adds the marker at the end
                            // point of the last segment.
                            tmpgraphics.DrawImage(marker, xNext - plotStyle.MarkerSize / 2,
                            yNext - plotStyle.MarkerSize / 2);

                        }
                        //print usual line plot
                        else
                        {
                            index = startindex;
                            while ((index < stopindex) && manager.PaintingEnabled)
                            {
                                yNew = myGetY(index);
                                xNew = myGetX(index);

                                yNext = myGetY(index + 1);
                                xNext = myGetX(index + 1);

                                mypath.AddLine(xNew, yNew, xNext, yNext);
                                index += speed;
                            }
                            tmpgraphics.DrawPath(pen, mypath);
                        }
                    }
                    // Transparent pixels left by the earlier clear let plots already drawn into
                    // the shared buffer show through.
                    manager.GDIbuffer.Graphics.DrawImage(mybitmap, 0, 0);
                }
            }
            catch (OverflowException)
            {

            }
            catch (Exception f)
            {
                s = ToString() + ".PaintPlot";
                ErrorReport.Report(f, s);
            }
            finally
            {
                if (pen != null) pen.Dispose();
                if (pen2 != null) pen2.Dispose();
            }
            // The result is 0 in every case except NoLine with no marker, including after a caught
            // exception.
            return 0;
        }

        /// <summary>
        /// Converting the double data value to a integer pixel
        /// value using the linear y-scale object.
        /// </summary>
        /// <param name="i">Data array index</param>
        /// <returns>New y-coordinate</returns>
        private int GetYDataLin(int i)
        {
            int yNew = 0;
            try
            {
                // Linear mapping: Origin 300, value 2.5, Scalefactor -40 gives pixel 200.
                // Convert.ToInt32 rounds halves to even and throws for results outside the int
                // range.
                yNew = Convert.ToInt32(scaleY.Origin + (data.TupelList[i].YValue * scaleY.Scalefactor));
            }
            catch (OverflowException)
            {
                // Out-of-range pixels are pinned to 0 rather than skipped.
                yNew = 0;
            }
            catch (Exception e)
            {
                // Other failures, such as an index past the end of the list, are reported and
                // yield 0.
                string s = ToString() + ".GetYDataLin" + yNew.ToString();
                ErrorReport.Report(e, s);
            }
            return yNew;
        }
        /// <summary>
        /// Converting the double data value to a integer pixel
        /// value using the linear x-scale object.
        /// </summary>
        /// <param name="i">Data array index</param>
        /// <returns>New x-coordinate</returns>        
        private int GetXDataLin(int i)
        {
            int xNew = 0;
            try
            {
                // Only overflow is handled here; other exceptions reach the painting method's
                // handler.
                xNew = Convert.ToInt32(scaleX.Origin + (data.TupelList[i].XValue * scaleX.Scalefactor));
            }
            catch (OverflowException)
            {
                xNew = 0;
            }
            return xNew;
        }
       /// <summary>
       /// Converting the double data value to a integer pixel
       /// value using the logarithmic y-scale object.
       /// </summary>
       /// <param name="i">Data array index</param>
       /// <returns>New y-coordinate</returns>   
        private int GetYDataLog(int i)
        {
            int yNew = 0;
            try
            {
                // The log mapping subtracts: Origin 400, value 100, Scalefactor 50 gives 400 - 2 *
                // 50 = 300. Log10 of zero is minus infinity and of a negative value NaN. Both make
                // Convert.ToInt32 throw OverflowException, so such points land at 0.
                yNew = Convert.ToInt32(scaleY.Origin - (Math.Log10(data.TupelList[i].YValue) * scaleY.Scalefactor));

            }
            catch (OverflowException)
            {
                yNew = 0;
            }
            return yNew;
        }
        /// <summary>
        /// Converting the double data value to a integer pixel
        /// value using the logarithmic x-scale object.
        /// </summary>
        /// <param name="i">Data array index</param>
        /// <returns>New x-coordinate</returns>
        private int GetXDataLog(int i)
        {
            int xNew = 0;
            try
            {
                // Same mapping and handling of zero or negative values as GetYDataLog, applied to
                // XValue.
                xNew = Convert.ToInt32(scaleX.Origin - (Math.Log10(data.TupelList[i].XValue) * scaleX.Scalefactor));

            }
            catch (OverflowException)
            {
                xNew = 0;
            }
            return xNew;
        }

        /// <summary>
        /// Generalized function for drawing plots within a scope- or yt-display.
        /// To avoid rounding errors only one [t;x]-grid coordinate per data tupel is calculated. 
        /// Depending on the chosen line-style this coordinate is either connected to its 
        /// predecessor(all line styles except for "NoLine") or not. These operations
        /// are performed into a Path (which can be graphically smoothed). Next, the Path is 
        /// drawn to a temporay Bitmap. In a third step the content of the temporary 
        /// Bitmap is drawn to the GDI buffer using its own Graphics-object. 
        /// </summary>
        /// <returns></returns>
        private int PaintPlot_t()
        {
            int xNew = 0;								//new x coordinate
            int xNext = 0;								//next x coordinate
            int yNew = 0;								//new y coordinate
            int yNext = 0;								//next y coordinate
            int index = 0;				                //array counter

            Pen pen = null, pen2 = null;									//used for markers and lines
            string s;

            try
            {
                lock(manager)
                {
                    // set clip rectangle so as not to overwrite the axes
                    manager.GDIbuffer.Graphics.SetClip(
                        new RectangleF(manager.TotalTextWidthYAxis, 0, manager.DisplayRect.Width - manager.TotalTextWidthYAxis,
                                       manager.DisplayRect.Height - manager.TotalTextHeight_tAxis));

                    // create pens
                    pen = new Pen(plotStyle.LineColor, plotStyle.LineWidth);
                    pen.DashStyle = (DashStyle)plotStyle.LineStyle;

                    pen2 = new Pen(plotStyle.MarkerColor);

                    // clear drawing surface tmpgraphics
                    tmpgraphics.Clear(Color.Transparent);
                    // clear drawing path of tmpgraphics
                    mypath.Reset();

                    //print MarkerPlot - only dots in k-mode
                    if (plotStyle.LineStyle == ELineStyle.NoLine)
                    {
                        MakeMarker();		//sets a Bitmap
                        if (plotStyle.MarkerType != EMarkerType.None)
                        {
                            index = startindex;
                            while ((index <= stopindex) && manager.PaintingEnabled)
                            {
                                // The time axis is always linear: pixel = Origin + Ticks *
                                // Scalefactor, where one tick is 100 ns.
                                xNew = Convert.ToInt32(scale_t.Origin + (data.TupelList[index].Time.Ticks * scale_t.Scalefactor));
                                yNew = myGetY(index);
                                tmpgraphics.DrawImage(marker, xNew - plotStyle.MarkerSize / 2,
                                                      yNew - plotStyle.MarkerSize / 2);
                                index += speed;
                            }
                        }
                        else
                            return -1;
                    }
                    else
                    {
                        //print all lines except dots
                        if (plotStyle.MarkerType != EMarkerType.None)
                        {
                            MakeMarker();
                            index = startindex;
                            while ((index < stopindex) && manager.PaintingEnabled)
                            {
                                yNew = myGetY(index);
                                xNew = Convert.ToInt32(scale_t.Origin + (data.TupelList[index].Time.Ticks * scale_t.Scalefactor));

                                yNext = myGetY(index + 1);
                                xNext = Convert.ToInt32(scale_t.Origin + (data.TupelList[index + 1].Time.Ticks * scale_t.Scalefactor));

                                tmpgraphics.DrawImage(marker, xNew - plotStyle.MarkerSize / 2.0f,
                                yNew - plotStyle.MarkerSize / 2.0f);

                                mypath.AddLine(xNew, yNew, xNext, yNext);
                                index += speed;
                            }

                            tmpgraphics.DrawPath(pen, mypath);
                            tmpgraphics.DrawImage(marker, xNext - plotStyle.MarkerSize / 2,
                            yNext - plotStyle.MarkerSize / 2);

                        }
                        //print usual line plot
                        else
                        {
                            index = startindex;
                            while ((index < stopindex) && manager.PaintingEnabled)
                            {
                                yNew = myGetY(index);
                                yNext = myGetY(index + 1);
                                // transform values to pixels
                                xNew = Convert.ToInt32(scale_t.Origin + (data.TupelList[index].Time.Ticks * scale_t.Scalefactor));
                                xNext = Convert.ToInt32(scale_t.Origin + (data.TupelList[index + 1].Time.Ticks * scale_t.Scalefactor));

                                mypath.AddLine(xNew, yNew, xNext, yNext);
                                index += speed;
                            }
                            tmpgraphics.DrawPath(pen, mypath);
                        }
                    }
                    manager.GDIbuffer.Graphics.DrawImage(mybitmap, 0, 0);
                }
            }
            catch (OverflowException)
            {
                // An overflow in the tick conversion ends the pass before the path is drawn; the
                // method still returns 0.
                xNew = 0;
                xNext = 0;
            }
            catch (Exception e)
            {
                s = ToString() + ".PaintPlot_t";
                ErrorReport.Report(e, s);
            }
            finally
            {
                if (pen != null) pen.Dispose();
                if (pen2 != null) pen2.Dispose();
            }
            return 0;
        }
        /// <summary>
        /// When markers shall be drawn, this function has to be called first.
        /// It creates a bitmap with the styles specified in the plot style.
        /// </summary>
        private void MakeMarker()
        {
            // Integer division: MarkerSize 12 gives a 2-pixel pen, and sizes below 5 give 0.
            int width = plotStyle.MarkerSize / 5; // apparently good value for markerwidth
            Pen tmppen = new Pen(plotStyle.MarkerColor, width);

            // set new size for marker
            if (marker != null) marker.Dispose();
            marker = new Bitmap(plotStyle.MarkerSize, plotStyle.MarkerSize, tmpgraphics);
            // A new marker bitmap, MarkerSize square, is made on every call. A MarkerSize of 0
            // makes the Bitmap constructor throw, which the painting method catches.
            Graphics grafmarker = Graphics.FromImage(marker);

            switch (plotStyle.MarkerType)
            {
                case EMarkerType.Circle:
                    // Inset by the pen width on each side so the stroke stays inside the bitmap:
                    // size 12 with pen 2 draws an 8 by 8 ellipse at 2,2.
                    grafmarker.DrawEllipse(tmppen, width, width,
                                           plotStyle.MarkerSize - 2 * width,
                                           plotStyle.MarkerSize - 2 * width);

                    break;
                case EMarkerType.Dot:
                    grafmarker.FillEllipse(new SolidBrush(plotStyle.MarkerColor),
                                           0, 0, 
                                           plotStyle.MarkerSize, plotStyle.MarkerSize);
                    break;
                case EMarkerType.Plus:
                    grafmarker.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize/5),
                        new PointF(plotStyle.MarkerSize/2f,0),
                        new PointF(plotStyle.MarkerSize/2f, plotStyle.MarkerSize));
                    
                    grafmarker.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize/5),
                        new PointF(0, plotStyle.MarkerSize/2f),
                        new PointF(plotStyle.MarkerSize, plotStyle.MarkerSize/2f));
                    break;
                case EMarkerType.Cross:
                    grafmarker.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize/5),
                        new Point(0,0),
                        new Point(plotStyle.MarkerSize, plotStyle.MarkerSize));
                    
                    grafmarker.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize/5),
                        new Point(plotStyle.MarkerSize, 0),
                        new Point(0, plotStyle.MarkerSize));
                    break;
                case EMarkerType.Custom:
                    if (plotStyle.CustomMarker != null)
                    {
                        // A null CustomMarker leaves the blank bitmap, so the markers do not show.
                        marker = new Bitmap(plotStyle.CustomMarker, new Size(plotStyle.MarkerSize, plotStyle.MarkerSize));                        
                    }
                    break;
            }
            grafmarker.Dispose();
            tmppen.Dispose();
        }
        /// <summary>
        /// Method for invoking the event.
        /// </summary>
        /// <returns></returns>
        private int FireEvent()
        {
            // A handler that throws stops the multicast call, so later subscribers are skipped;
            // the error is reported and -1 returned.
            if(modifyplotevent != null)
            {
                try
                {
                    modifyplotevent(this,new EventArgs());
                    return 0;
                }
                catch(Exception e)
                {
                    string s = ToString() + ".FireEvent";
                    ErrorReport.Report(e, s);
                    return -1;
                }
            }
            return 0;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Delegate called on modifications of the data object.
        /// The plot has to be repainted.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void OnModifyData(object sender, EventArgs e)
        {
            modified = true;
            FireEvent();
        }
        private void OnModifyPlotStyle(object sender, EventArgs e)
        {
            modified = true;
            FireEvent();

        }
        /// <summary>
        /// Delegate called on modifcation of either x or y scales.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModifyScale(Object sender, EventArgs e)
        {
            // The args must be a ScaleEvent or the cast throws. Only Scaling events force a
            // redraw; for other types the event is passed on and Paint keeps copying the cached
            // bitmap.
            if (((ScaleEvent)e).Type == EScaleEventType.Scaling)
                modified = true;
            FireEvent();
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Disposing unmanaged resources when GC runs.
        /// </summary>
        ~Plot()
        {
          Dispose();
        }
        /// <summary>
        /// Disposing resources (Bitmap and DataStore object)
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated calls harmless, so objectcount drops only once per plot.
            if (!this.disposed)
            {
                objectcount--;
                if (tmpgraphics != null)
                    tmpgraphics.Dispose();
                if (mybitmap != null)  // free system resources
                    mybitmap.Dispose(); 
                if (marker != null)
                    marker.Dispose();
                if (mypath != null)
                    mypath.Dispose();
                if (data != null)      // free data object
                    data.Dispose();
                disposed = true;
            }
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Optimization of Paint function
        /// <summary>
        /// This function sets the start index and stop index for
        /// the plot. 
        /// </summary>
        private void SetArrayLimits()
        {
            long min = 0;
            string s;
            try
            {
				// when marker plot
				if(name == Properties.Resources.MarkerPlotName)
				{
					// The marker plot always spans the whole list, whatever the scale range.
					startindex = 0;
					stopindex = data.TupelList.Count - 1;
					return;
				}

				// depending on plot type get min and max values
					switch (manager.Type)
					{
						case EPlotType.YX:
							startindex = GetIndex(scaleX.Min);
							stopindex = GetIndex(scaleX.Max);
							break;
						case EPlotType.Yt:
							startindex = GetTimeIndex(scale_t.Minticks);
							stopindex = GetTimeIndex(scale_t.Maxticks);
							break;
						case EPlotType.Scope:
							// The scope window ends at the current time: a ScopeSpan of 10 s
							// starts it 100,000,000 ticks before DateTime.Now.
							min = DateTime.Now.Ticks - manager.ScopeSpan.Ticks;
							startindex = GetTimeIndex(min);
							stopindex = GetTimeIndex(DateTime.Now.Ticks);
							break;
					}
            }
            catch (Exception e)
            {
                // On failure the previous startindex and stopindex stay in place.
                s = ToString() + ".SetArrayLimits";
                ErrorReport.Report(e, s);
            }
			return;
        }
        /// <summary>
        /// Binary search for the needed data array index
        /// </summary>
        /// <param name="value">Max or min value </param>
        /// <returns>Array index</returns>
        private int GetIndex(double value)
        {
            double tupelvalue = 0;
            int mid = 0;
            int left = 0;
            int right = 0;
            string s;

            try
            {
                // Binary search that requires TupelList sorted ascending by XValue. A value at or
                // below MinimumX, or an empty list, gives index 0.
                if (value <= data.MinimumX)											//assure that array overflow is avoided
                    return 0;

                lock (data.TupelList)
                {
                    right = data.TupelList.Count;
                }

                if (right <= 0)														//no array index found (array is empty)
                    return 0;

                mid = right / 2;
                lock (data.TupelList)
                {
                    tupelvalue = data.TupelList[mid].XValue;							//get center of tupel array
                }
                // With XValues 0 to 7 and value 5.5, mid goes 4, 6, 5 and the search returns 5,
                // the last tupel below the value.
                while (right - left > 1)
                {                                                                   //right - left is size of searching window
                    // An equal value moves the window left, so with XValues 0 to 7 a value of 4
                    // returns 3, the index before the exact hit.
                    if (value <= tupelvalue)                                        //left array part is search window
                    {
                        right = mid;
                        mid -= (right - left) / 2;

                        lock (data.TupelList)
                        {
                            tupelvalue = data.TupelList[mid].XValue;
                        }
                    }
                    else                                                            //right array part is search window
                    {
                        left = mid;
                        mid += (right - left) / 2;

                        lock (data.TupelList)
                        {
                            tupelvalue = data.TupelList[mid].XValue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s = ToString() + ".GetIndex";
                ErrorReport.Report(e, s);
            } 
            if (mid < data.TupelList.Count)
                return mid;
            else
                return data.TupelList.Count;
        }
		/// <summary>
		/// The same as search routine as above but with ticks
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
        private int GetTimeIndex(long v)
        {
            long tupelvalue;
            int mid = 0;
            int left = 0;
            int right = 0;
            string s;
            try
            {
                // Same search over ticks. Ticks at or before TStart, or an empty list, give 0. The
                // list must be in ascending time order.
                if (v <= data.TStart.Ticks)
                    return 0;
                lock (data.TupelList)
                {
                    right = data.TupelList.Count;
                }

                if (right <= 0)
                    return 0;

                mid = right / 2;
                lock (data.TupelList)
                {
                    tupelvalue = data.TupelList[mid].Time.Ticks;
                }
                while (right - left > 1)
                {
                    // Strict comparison: unlike GetIndex, an equal tick moves the window right.
                    if (v < tupelvalue)
                    {
                        right = mid;
                        mid -= (right - left) / 2;

                        lock (data.TupelList)
                        {
                            tupelvalue = data.TupelList[mid].Time.Ticks;
                        }
                    }
                    else
                    {
                        left = mid;
                        mid += (right - left) / 2;

                        lock (data.TupelList)
                        {
                            tupelvalue = data.TupelList[mid].Time.Ticks;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s = ToString() + ".GetTimeIndex";
                ErrorReport.Report(e, s);
            }
            if (mid < data.TupelList.Count)
                return mid;
            else
                return data.TupelList.Count;
        }
        #endregion
	    #region Misc methods
        /// <summary>
        /// Method connects plot to other scale object.
        /// </summary>
        /// <param name="scale">Scale object to connect.</param>
        public virtual void ConnectToScale(IScale scale)
        {
            // Unlike the ScaleX, ScaleY and Scale_t setters, this neither marks the plot modified
            // nor raises an event.
            if (scale == null)
                return;

            //remove old delegate and set new
            switch(scale.Scaletype)
            {
                case EScaleType.X:
                    if(scale != this.scaleX)
                    {
                        this.scaleX.ModifyScaleEvent -= new ModifyScaleEventHandler(OnModifyScale);
                        this.scaleX = scale;
                        this.scaleX.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
                    }
                    break;
                case EScaleType.Y:
                    if(scale != this.scaleY)
                    {
                        this.scaleY.ModifyScaleEvent -= new ModifyScaleEventHandler(OnModifyScale);
                        this.scaleY = scale;
                        this.scaleY.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
                    }
                    break;
                case EScaleType.t:
                    if(scale != this.scale_t)
                    {
                        this.scale_t.ModifyScaleEvent -= new ModifyScaleEventHandler(OnModifyScale);
                        this.scale_t = scale;
                        this.scale_t.ModifyScaleEvent += new ModifyScaleEventHandler(OnModifyScale);
                    }
                    break;
            }
        }
        /// <summary>
        /// Updates the drawing region. It has to be called when the underlying grafica
        /// object resizes...
        /// </summary>
        public virtual void UpdateDrawingRegion()
        {
            // Must be called after the display resizes, because the bitmap is sized only here and
            // in the constructor. The new bitmap starts empty and modified is not set.
            if (tmpgraphics != null) tmpgraphics.Dispose();
            if (mybitmap != null) mybitmap.Dispose();
            mybitmap = new Bitmap(this.manager.DisplayRect.Width, this.manager.DisplayRect.Height);
            mybitmap.SetResolution(manager.DpiX, manager.DpiY);
            tmpgraphics = Graphics.FromImage(mybitmap); 
        }
        #endregion

        #region Saving
        /// <summary>
        /// Method to save to binary file.
        /// </summary>
        /// <param name="filename">Filename.</param>
        public virtual void SaveToFile(string filename)
        {
            System.IO.FileStream outFile = null;
            System.IO.BinaryWriter bindatei = null;
            string s;

            try
            {
                // Writes two files: the style goes to filename and the tupels to a second file
                // named below. BinaryWriter stores strings length-prefixed in UTF-8 and colour
                // channels as single bytes in A, R, G, B order.
                manager.Parent.SendUserMessage(Properties.Resources.UserMessageSave);
                outFile = new System.IO.FileStream(filename, System.IO.FileMode.Create);
                bindatei = new System.IO.BinaryWriter(outFile);

                //Plot name
                bindatei.Write(this.Name);

                //PlotStyle data
				bindatei.Write(plotStyle.LineColor.A);        // line color
                bindatei.Write(plotStyle.LineColor.R);        // line color	
                bindatei.Write(plotStyle.LineColor.G);        // line color	
                bindatei.Write(plotStyle.LineColor.B);        // line color
				// Enums are stored by name, so a reader has to parse names, and renaming enum
				// members makes old files unreadable.
				bindatei.Write(plotStyle.LineStyle.ToString());        // line style

                bindatei.Write(plotStyle.LineWidth);          // line width

                bindatei.Write(plotStyle.MarkerColor.A);      // marker color	
                bindatei.Write(plotStyle.MarkerColor.R);      // marker color	
                bindatei.Write(plotStyle.MarkerColor.G);      // marker color	
                bindatei.Write(plotStyle.MarkerColor.B);      // marker color

                bindatei.Write(plotStyle.MarkerSize);         // marker size

				bindatei.Write(plotStyle.MarkerType.ToString());       // marker type

            }
            catch (Exception ex)
            {
                s = ToString() + ".SaveToFile";
                ErrorReport.Report(ex, s);
            }
            finally
            {
                if (outFile != null)
                   outFile.Close();
                if (bindatei != null)    
                   bindatei.Close();
            }


            // The data file is attempted even when writing the style file failed.
            int index;
            // open second data file
            try
            {
                // The data file is the style file's name with the data extension, so
                // "run.v2.sty" gives "run.v2" plus the data extension.
                filename = System.IO.Path.ChangeExtension(filename, Properties.Resources.PlotDataFileExtension);

                outFile = new System.IO.FileStream(filename, System.IO.FileMode.Create);
                bindatei = new System.IO.BinaryWriter(outFile);

                // Layout: tupel count as Int32, then XValue, YValue and Time.Ticks for each tupel,
                // in that order. A reader must follow the same order.
                // The list is locked, so points added or trimmed meanwhile wait for the save.
                lock (data.TupelList)
                {
                    bindatei.Write(data.TupelList.Count);

                    for (index = 0; index < data.TupelList.Count; index++)
                    {
                        bindatei.Write(data.TupelList[index].XValue);
                        bindatei.Write(data.TupelList[index].YValue);
                        bindatei.Write(data.TupelList[index].Time.Ticks);
                    }
                }
                manager.Parent.SendUserMessage(Properties.Resources.UserMessageSavingFinished);
            }
            catch (Exception ex)
            {
                s = ToString() + " SaveToFile ";
                ErrorReport.Report(ex, s);
            }
            finally
            {
                if (bindatei != null)
                    bindatei.Close();
                if (outFile != null)
                    outFile.Close();
            }
        }
        #endregion
    }
}
