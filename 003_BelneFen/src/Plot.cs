/*
 * Renders one series of data tuples into a private off-screen bitmap and copies that bitmap onto
 * the manager's shared GDI buffer. The plot subscribes to its data store, its plot style and its
 * three scales. Data and style changes set the modified flag and re-raise myModifyPlotEvent; scale
 * changes do the same, but only scaling events set the flag. Paint redraws only while modified is
 * set and otherwise reuses the cached bitmap. A redraw picks the index range to draw, binds linear
 * or logarithmic coordinate functions, then calls PaintPlot or PaintPlot_t. SaveToFile writes the
 * style to one file and the tuples to a second file next to it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using BelneFen.Properties;

namespace BelneFen
{
    /// <summary>
    /// the Plot class
    /// </summary>
    [Serializable]
    public class Plot : IPlot, IDisposable
    {
        #region objects

        /// <summary>
        /// plot event
        /// </summary>
        [field: NonSerialized]
        public event ModifyPlotEventHandler myModifyPlotEvent;

        #endregion

        #region fields

        /// <summary>
        /// Both delegates map a tuple index to a pixel coordinate; Paint binds them to the linear
        /// or log variant before each redraw.
        /// </summary>
        private delegate int GetXData(int i);
        private delegate int GetYData(int i);
        /// <summary>
        /// PaintPlot uses both delegates, while PaintPlot_t uses only myGetY and computes x from
        /// the tuple time.
        /// </summary>
        private GetXData myGetX;
        private GetYData myGetY;
        private IDataStore data;
        private string name;
        private IPlotStyle plotStyle;
        /// <summary>
        /// Indices into data.TupelList that bound the drawn range, with stopindex inclusive; they
        /// are set on every redraw, either by SetArrayLimits or to the full list.
        /// </summary>
        private int startindex;
        private int stopindex;
        /// <summary>
        /// Shared by all plots: the constructors increment it and Dispose decrements it, and the
        /// chained constructor appends its current value to the default name.
        /// </summary>
        public static int objectcount;
        private bool disposed;
        private IScale scaleX;
        private IScale scaleY;
        private IScale scale_t;
        /// <summary>
        /// When false, Paint returns 1 at once and nothing is copied to the buffer.
        /// </summary>
        private bool showplot = true;
        /// <summary>
        /// Starts true so the first Paint call draws instead of copying an empty bitmap.
        /// </summary>
        private bool modified = true;
        private int speed = 1;

        #endregion

        #region non serialized fields

        /// <summary>
        /// Manager and GDI objects are marked NonSerialized, so serializing a plot stores only its
        /// data, style, scales and flags.
        /// </summary>
        [NonSerialized]
        private IPlotManager manager;

        /// <summary>
        /// holds the bitmap representation of the plot
        /// </summary>
        [NonSerialized]
        private Bitmap mybitmap;

        /// <summary>
        /// Draws into mybitmap and is rebuilt together with it in UpdateDrawingRegion.
        /// </summary>
        [NonSerialized]
        private Graphics tmpgraphics;
        
        /// <summary>
        /// Collects all line segments of one redraw so they are stroked with a single DrawPath
        /// call; it is reset at the start of each paint.
        /// </summary>
        [NonSerialized]
        private GraphicsPath mypath;

        /// <summary>
        /// Rebuilt by MakeMarker on each redraw that draws markers, and disposed before it is
        /// replaced.
        /// </summary>
        [NonSerialized]
        private Bitmap marker;

        #endregion

        #region properties

        /// <summary>
        /// Step through the tuple list while painting: with speed 3 and a range of 0..9, markers
        /// are drawn at indices 0, 3, 6 and 9.
        /// </summary>
        public int Speed
        {
            get { return speed; }
            // Values below 1 are ignored and leave the current step unchanged.
            set { if( value > 0 ) speed = value; }
        }


        /// <summary>
        /// Moves the OnModifyData subscription from the old store to the new one, then marks the
        /// plot modified and notifies listeners. The previous store is not disposed here.
        /// </summary>
        public IDataStore Data
        {
            get { return data; }
            set
            {
                data.myModifyDataEvent -= OnModifyData;
                data = value;
                data.myModifyDataEvent += OnModifyData;
                modified = true;
                FireEvent();
            }
        }

        /// <summary>
        /// A name already used by any plot in manager.Plots is rejected silently, leaving the old
        /// name in place; assigning the current name does nothing.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    for (var i = 0; i < manager.Plots.Count; i++)
                    {
                        string n = manager.Plots[i].Name;
                        if (n == value)
                            return;
                    }
                    name = value;
                    modified = true;
                    FireEvent();
                }
            }
        }

        /// <summary>
        /// Raises the event only on an actual change, so setting the same value twice causes no
        /// repaint.
        /// </summary>
        public bool Showplot
        {
            get { return showplot; }
            set 
            {
                if (value != showplot)
                {
                    showplot = value;
                    modified = true;
                    FireEvent();
                }
            }
        }

        /// <summary>
        /// Setting this to true from outside forces the next Paint to redraw from the data instead
        /// of reusing the bitmap.
        /// </summary>
        public bool Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// Assignment only stores the reference; it sets no modified flag and raises no event.
        /// </summary>
        public IPlotStyle PlotStyle
        {
            get { return plotStyle; }
            set { plotStyle = value;}
        }

        /// <summary>
        /// Moves the OnModifyScale handler to the new scale so the old one no longer triggers
        /// repaints; a null value fails at the subscription.
        /// </summary>
        public IScale ScaleX
        {
            get { return scaleX; }
            set
            {
                if (scaleX != null)
                    scaleX.ModifyScaleEvent -= OnModifyScale;
                scaleX = value;
                scaleX.ModifyScaleEvent += OnModifyScale;
                modified = true;
                FireEvent();
            }
        }

        /// <summary>
        /// Same rewiring as ScaleX, for the Y scale.
        /// </summary>
        public IScale ScaleY
        {
            get { return scaleY; }
            set
            {
                if (scaleY != null)
                    scaleY.ModifyScaleEvent -= OnModifyScale;
                scaleY = value;
                scaleY.ModifyScaleEvent += OnModifyScale;
                modified = true;
                FireEvent();
            }
        }

        /// <summary>
        /// Same rewiring as ScaleX, for the time scale used by Yt and Scope plots.
        /// </summary>
        public IScale Scale_t
        {
            get { return scale_t; }
            set
            {
                if (scale_t != null)
                    scale_t.ModifyScaleEvent -= OnModifyScale;
                scale_t = value;
                scale_t.ModifyScaleEvent += OnModifyScale;
                modified = true;
                FireEvent();
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The manager must already hold at least one scale in each of ScalesX, ScalesY and
        /// Scalest, because the first entry of each becomes this plot's default scale.
        /// </summary>
        public Plot(IPlotManager manager)
        {
            this.manager = manager;
            // The cast requires the manager's first scales to be Scale instances.
            scaleX = (Scale)manager.ScalesX[0];
            scaleY = (Scale)manager.ScalesY[0];
            scale_t = (Scale)manager.Scalest[0];
            data = new DataStore();
            mypath = new GraphicsPath();

            // With the counter at 2, the name becomes the resource text followed by "2".
            name = Resources.DefaultPlotName + objectcount;
            objectcount++;
            plotStyle = new PlotStyle();

            //connect events
            data.myModifyDataEvent += OnModifyData;
            plotStyle.PlotStyleEvent += OnModifyPlotStyle;
            scaleX.ModifyScaleEvent += OnModifyScale;
            scaleY.ModifyScaleEvent += OnModifyScale;
            scale_t.ModifyScaleEvent += OnModifyScale;


            //initialize drawing bitmaps
            mybitmap = new Bitmap(manager.DisplayRect.Width, manager.DisplayRect.Height);
            // Matching the manager's DPI keeps coordinates drawn into the bitmap at the same scale
            // when it is copied onto the buffer.
            mybitmap.SetResolution(manager.DpiX, manager.DpiY);
            tmpgraphics = Graphics.FromImage(mybitmap);
        }

        /// <summary>
        /// Copy constructor: this(manager) has already created a fresh store and style and wired
        /// them up; they are replaced by copies of the source's data and style.
        /// </summary>
        public Plot(IPlotManager manager, IPlot source)
            : this(manager)
        {
            objectcount++;
            //disconnect events
            data.myModifyDataEvent -= OnModifyData;
            plotStyle.PlotStyleEvent -= OnModifyPlotStyle;

            // A source without data yields an empty store instead of a copy.
            if (source.Data != null)
                data = new DataStore(source.Data);
            else
            {
                data = new DataStore();
            }
            
            name = source.Name;
            plotStyle = new PlotStyle(source.PlotStyle);

            //connect events
            data.myModifyDataEvent += OnModifyData;
            plotStyle.PlotStyleEvent += OnModifyPlotStyle;
        }
        
        /// <summary>
        /// Replaces the default empty store with a copy of the given one, moving the data handler
        /// to it.
        /// </summary>
        public Plot(IPlotManager manager, IDataStore store) : this(manager)
        {
            data.myModifyDataEvent -= OnModifyData;
            data = new DataStore(store);
            data.myModifyDataEvent += OnModifyData;
        }

        /// <summary>
        /// Overrides the default generated name without the uniqueness check done by the Name
        /// setter.
        /// </summary>
        public Plot(IPlotManager manager, string plotname) : this(manager)
        {
            name = plotname;
        }

        /// <summary>
        /// Chains through the store constructor, then applies the given name.
        /// </summary>
        public Plot(IPlotManager manager, IDataStore store, string plotname) : this(manager, store)
        {
            name = plotname;
        }

        #endregion

        #region methods

        /// <summary>
        /// paints the plot on the current background of the gdibuffer
        /// </summary>
        public virtual int Paint()
        {
            // Return codes: 1 hidden, 0 drawn or copied from cache, -1 for an empty list, an
            // exception, or a marker-only style without markers.
            if (!showplot)
                return 1;
            var retval = -1;
            try
            {
                // The list lock is held through the whole redraw; GetIndex and GetTimeIndex lock
                // it again, which works because Monitor locks are reentrant for the same thread.
                lock (data.TupelList)
                {
                    if (modified)
                    {
                        // Returning here skips the reset of modified below, so every later Paint
                        // retries the redraw until data arrives.
                        if (data.TupelList.Count == 0)
                            return -1;

                        // DeletingEnabled is switched off while the indices and drawing are in use
                        // and switched back on after the switch below.
                        data.DeletingEnabled = false;

                        //delete the old plot
                        tmpgraphics.Clear(manager.ManagerColor);
                
                        //start and stop indices
                        if (manager.Optimize)
                        {
                            // Optimized mode limits drawing to tuples inside the visible scale
                            // range found by binary search.
                            SetArrayLimits();
                        }
                        else
                        {
                            // Without optimization every tuple from the first to the last is
                            // drawn.
                            startindex = 0;
                            stopindex = data.TupelList.Count - 1;
                        }
                        //now paint
                        switch (manager.Type)
                        {
                            // Log scales use the GetXDataLog and GetYDataLog mappings; linear
                            // scales use GetXDataLin and GetYDataLin.
                            case EPlotType.YX:
                                //depends on linear or logarithmic scale
                                myGetX = scaleX.Log ? GetXDataLog : GetXDataLin;
                                myGetY = scaleY.Log ? GetYDataLog : GetYDataLin;
                                retval = PaintPlot();
                                break;
                            // Yt and Scope both take x from the timestamp; they differ only in how
                            // SetArrayLimits picks the range.
                            case EPlotType.Yt:
                                myGetY = scaleY.Log ? GetYDataLog : GetYDataLin;
                                retval = PaintPlot_t();
                                break;
                            case EPlotType.Scope:
                                myGetY = scaleY.Log ? GetYDataLog : GetYDataLin;
                                retval = PaintPlot_t();
                                break;
                        }
                        data.DeletingEnabled = true;
                    }
                    else
                    {
                        // Nothing changed, so the cached bitmap from the last redraw is copied to
                        // the buffer without touching the data.
                        manager.GDIbuffer.Graphics.DrawImage(mybitmap,0,0);
                        retval = 0;
                    }
                    // The flag is cleared even when the drawing method returned -1, so a failed
                    // draw is not repeated until something changes.
                    modified = false;

                }
            }
            catch (Exception e)
            {
                var mes = ToString() + ".Paint";
                ErrorReport.Report(e, mes);
            }
            return retval;
        }

        

        /// <summary>
        /// paints a Y(X) plot
        /// </summary>
        /// <returns>-1 if nothing is drawn, 0 otherwise</returns>
        private int PaintPlot()
        {
            int x = 0, y = 0, x1 = 0, y1 = 0, i = 0;
            Pen p = null;

            try
            {
                // Locking the manager serializes use of the shared GDI buffer between plots.
                lock (manager)
                {


                    // The clip excludes the Y-axis label strip at the left and the X-axis label
                    // strip at the bottom. For an 800x600 display with a 50 px label width and a
                    // 30 px label height, the clip is x 50..800, y 0..570, and it limits the
                    // DrawImage at the end.
                    manager.GDIbuffer.Graphics.SetClip(new RectangleF(manager.TotalTextWidthYAxis, 0,
                                                                                manager.DisplayRect.Width -
                                                                                manager.TotalTextWidthYAxis,
                                                                                manager.DisplayRect.Height -
                                                                                manager.TotalTextHeightXAxis));
                    p = new Pen(plotStyle.LineColor, plotStyle.LineWidth);
                    // The enum value is cast straight to DashStyle, so the numbering of ELineStyle
                    // decides the dash pattern.
                    p.DashStyle = (DashStyle)plotStyle.LineStyle;
                    // The bitmap is cleared to transparent so only the curve covers what is
                    // already in the buffer when the bitmap is copied.
                    tmpgraphics.Clear(Color.Transparent);
                    mypath.Reset();
                    //only markers
                    if (plotStyle.LineStyle == ELineStyle.NoLine)
                    {
                        MakeMarker();
                        if (plotStyle.MarkerType != EMarkerType.None)
                        {
                            // Clearing manager.PaintingEnabled stops the loop early; what has been
                            // drawn so far is still copied.
                            for (var j = startindex; j <= stopindex && manager.PaintingEnabled; j += speed)
                            {
                                y = myGetY(j);
                                x = myGetX(j);
                                // Centering uses integer division: with MarkerSize 9 the marker's
                                // top-left lies 4 px left of and above the data point.
                                tmpgraphics.DrawImage(marker, x - plotStyle.MarkerSize / 2, y - plotStyle.MarkerSize / 2);
                            }
                        }
                        else
                            return -1;
                    }

                    //lines with markers
                    else if (plotStyle.MarkerType != EMarkerType.None)
                    {
                        MakeMarker();
                        for (i = startindex; i < stopindex && manager.PaintingEnabled; i += speed)
                        {
                            y = myGetY(i);
                            x = myGetX(i);
                            y1 = myGetY(i + 1);
                            x1 = myGetX(i + 1);
                            tmpgraphics.DrawImage(marker, x - plotStyle.MarkerSize / 2, y - plotStyle.MarkerSize / 2);
                            mypath.AddLine(x, y, x1, y1);
                        }
                        // The path is stroked once, after all segments are collected, and the
                        // final marker then goes on the end point of the last segment.
                        tmpgraphics.DrawPath(p, mypath);
                        tmpgraphics.DrawImage(marker, x1 - plotStyle.MarkerSize / 2, y1 - plotStyle.MarkerSize / 2);
                    }
                    else
                    {
                        // Plain line style: same segment walk without markers.
                        for (i = startindex; i < stopindex && manager.PaintingEnabled; i += speed)
                        {
                            y = myGetY(i);
                            x = myGetX(i);
                            y1 = myGetY(i + 1);
                            x1 = myGetX(i + 1);
                            mypath.AddLine(x, y, x1, y1);
                        }
                        tmpgraphics.DrawPath(p, mypath);
                    }
                    // The finished bitmap is copied onto the clipped buffer at the origin.
                    manager.GDIbuffer.Graphics.DrawImage(mybitmap,0,0);
                }
            }
            catch (OverflowException)
            {
            }
            catch (Exception e)
            {
                var mes = ToString() + ".PaintPlot";
                ErrorReport.Report(e, mes);
            }
            finally
            {
                if (p != null) p.Dispose();
            }
            return 0;
        }
        /// <summary>
        /// gets the yposition from the yvalues
        /// </summary>
        /// <param name="i">the index</param>
        /// <returns>the yposition</returns>
        private int GetYDataLin(int i)
        {
            // Linear mapping pixel = Origin + value * Scalefactor: Origin 400, Scalefactor -20 and
            // YValue 5 give 300. Convert.ToInt32 rounds to the nearest integer.
            var y = 0;
            try
            {
                y = Convert.ToInt32(scaleY.Origin +
                                    data.TupelList[i].YValue*scaleY.Scalefactor);
                                    
            }
            catch (OverflowException)
            {
                // Results outside the int range, and NaN, throw OverflowException in
                // Convert.ToInt32 and are drawn at 0.
                y = 0;
            }
            catch (Exception e)
            {
                var mes = ToString() + ".GetYDataLin" + y;
                ErrorReport.Report(e, mes);
            }
            return y;
        }
        /// <summary>
        /// gets the xposition from the xvalues
        /// </summary>
        /// <param name="i">the index</param>
        /// <returns>the xposition</returns>
        private int GetXDataLin(int i)
        {
            var x = 0;
            try
            {
                // Same linear mapping as the Y axis; only overflow is caught, so other exceptions
                // such as an invalid index propagate to the paint method.
                x = Convert.ToInt32(scaleX.Origin +
                                    data.TupelList[i].XValue * scaleX.Scalefactor);

            }
            catch (OverflowException)
            {
                x = 0;

            }
            return x;
        }
        /// <summary>
        /// gets the yposition from the yvaues (logarithmic mode)
        /// </summary>
        /// <param name="i">the index</param>
        /// <returns>the yposition</returns>
        private int GetYDataLog(int i)
        {
            var y = 0;
            try
            {
                // The log mapping subtracts: with Origin 500, Scalefactor 100 and YValue 100,
                // log10 gives 2 and the pixel is 500 - 200 = 300. Zero gives negative infinity and
                // negatives give NaN; both overflow the conversion and end up at 0.
                y = Convert.ToInt32(scaleY.Origin -
                                    Math.Log10(data.TupelList[i].YValue)*scaleY.Scalefactor);
            }
            catch (OverflowException)
            {
                y = 0;
            }
            return y;
        }
        /// <summary>
        /// gets the xposition from the xvaues (logarithmic mode)
        /// </summary>
        /// <param name="i">the index</param>
        /// <returns>the xposition</returns>
        private int GetXDataLog(int i)
        {
            var x = 0;
            try
            {
                // The same subtracting log mapping is applied to X values; values of zero or below
                // end up at 0 through the overflow path.
                x = Convert.ToInt32(scaleX.Origin - Math.Log10(data.TupelList[i].XValue) * scaleX.Scalefactor);

            }
            catch (OverflowException)
            {
                x = 0;

            }
            return x;
        }
        /// <summary>
        /// paints the plot if it is a Y(t) plot
        /// </summary>
        /// <returns>-1 if nothing is drawn, 0 otherwise</returns>
        private int PaintPlot_t()
        {
            int x = 0, y = 0, x1 = 0, y1 = 0, i = 0;
            Pen pen = null;
            
            try
            {
                lock (manager)
                {
                    // The clip matches PaintPlot, except that the bottom strip uses the height of
                    // the time-axis labels.
                    manager.GDIbuffer.Graphics.SetClip(new RectangleF(manager.TotalTextWidthYAxis, 0,
                                                                                manager.DisplayRect.Width -
                                                                                manager.TotalTextWidthYAxis,
                                                                                manager.DisplayRect.Height -
                                                                                manager.TotalTextHeight_tAxis));
                    // Pen and dash style are built as in PaintPlot and disposed in finally.
                    pen = new Pen(plotStyle.LineColor,plotStyle.LineWidth);
                    pen.DashStyle = (DashStyle)plotStyle.LineStyle;
                    
                    tmpgraphics.Clear(Color.Transparent);
                    mypath.Reset();
                    //only markers
                    if (plotStyle.LineStyle == ELineStyle.NoLine)
                    {
                        MakeMarker();
                        if (plotStyle.MarkerType != EMarkerType.None)
                        {
                            for (int j = startindex; j <= stopindex && manager.PaintingEnabled; j += speed)
                            {
                                // x = Origin + Ticks * Scalefactor, so Scalefactor is in pixels
                                // per 100 ns tick of the timestamp.
                                x = Convert.ToInt32(scale_t.Origin + data.TupelList[j].Time.Ticks*scale_t.Scalefactor);
                                y = myGetY(j);
                                tmpgraphics.DrawImage(marker, x - plotStyle.MarkerSize / 2, y - plotStyle.MarkerSize / 2);
                            }
                        }
                        else
                            return -1;
                    }

                    //lines with markers
                    else if (plotStyle.MarkerType != EMarkerType.None)
                    {
                        MakeMarker();
                        // The segment walk stops before stopindex because point i + 1 is read.
                        for (i = startindex; i < stopindex && manager.PaintingEnabled; i += speed)
                        {
                            y = myGetY(i);
                            y1 = myGetY(i + 1);
                            x = Convert.ToInt32(scale_t.Origin + data.TupelList[i].Time.Ticks * scale_t.Scalefactor);
                            x1 = Convert.ToInt32(scale_t.Origin + data.TupelList[i + 1].Time.Ticks * scale_t.Scalefactor);
                            // Float offsets center the marker exactly: MarkerSize 9 gives an
                            // offset of 4.5.
                            tmpgraphics.DrawImage(marker, x - plotStyle.MarkerSize / 2f, y - plotStyle.MarkerSize / 2f);
                            mypath.AddLine(x, y, x1, y1);
                        }
                        tmpgraphics.DrawPath(pen, mypath);
                        tmpgraphics.DrawImage(marker, x1 - plotStyle.MarkerSize / 2, y1 - plotStyle.MarkerSize / 2);
                    }
                    else
                    {
                        for (i = startindex; i < stopindex && manager.PaintingEnabled; i += speed)
                        {
                            y = myGetY(i);
                            y1 = myGetY(i + 1);
                            x = Convert.ToInt32(scale_t.Origin + data.TupelList[i].Time.Ticks * scale_t.Scalefactor);
                            x1 = Convert.ToInt32(scale_t.Origin + data.TupelList[i + 1].Time.Ticks * scale_t.Scalefactor);
                            mypath.AddLine(x, y, x1, y1);
                        }
                        tmpgraphics.DrawPath(pen, mypath);
                    }
                    manager.GDIbuffer.Graphics.DrawImage(mybitmap, 0, 0);
                }
            }
            catch (OverflowException )
            {

                // An overflow in a time conversion ends the drawing before the bitmap is copied to
                // the buffer.
                x = 0;
                x1 = 0;
            }
            catch (Exception e)
            {
                var mes = ToString() + ".PaintPlot_t";
                ErrorReport.Report(e, mes);
            }
            finally
            {
                if (pen != null) pen.Dispose();
            }
            return 0;
        }
        /// <summary>
        /// creates the marker bitmap for this plot
        /// </summary>
        private void MakeMarker()
        {
            // Stroke width is a fifth of the marker size in integer division: size 10 gives 2, and
            // sizes below 5 give 0.
            int strokesize = plotStyle.MarkerSize/5;
            var p = new Pen(plotStyle.MarkerColor,strokesize);
            if (marker != null) marker.Dispose();
            // The bitmap takes its resolution from tmpgraphics, so the marker matches the plot
            // bitmap's DPI.
            marker = new Bitmap(plotStyle.MarkerSize,plotStyle.MarkerSize, tmpgraphics);
            var m = Graphics.FromImage(marker);
            switch (plotStyle.MarkerType)
            {
                case EMarkerType.Circle:
                    // The ellipse is inset by the stroke width so the stroke stays inside the
                    // bitmap: size 10 draws a 6x6 ellipse at (2,2).
                    m.DrawEllipse(p, strokesize, strokesize, plotStyle.MarkerSize - 2 * strokesize, plotStyle.MarkerSize - 2 * strokesize);
                    break;
                case EMarkerType.Dot:
                    var b = new SolidBrush(plotStyle.MarkerColor);
                    // Dot fills the entire marker square.
                    m.FillEllipse(b, 0, 0, plotStyle.MarkerSize, plotStyle.MarkerSize);
                    break;
                case EMarkerType.Plus:
                    // Plus draws a vertical line and a horizontal line through the center at x =
                    // size/2 and y = size/2.
                    m.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize / 5), plotStyle.MarkerSize / 2f, 0, plotStyle.MarkerSize / 2f, plotStyle.MarkerSize);
                    m.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize / 5),0,plotStyle.MarkerSize/2f,plotStyle.MarkerSize,plotStyle.MarkerSize/2f);
                    break;
                case EMarkerType.Cross:
                    // Cross draws the two diagonals of the marker square.
                    m.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize / 5), 0, 0, plotStyle.MarkerSize, plotStyle.MarkerSize);
                    m.DrawLine(new Pen(plotStyle.MarkerColor, plotStyle.MarkerSize / 5), plotStyle.MarkerSize, 0, 0, plotStyle.MarkerSize);
                    break;
                case EMarkerType.Custom:
                    if (plotStyle.CustomMarker != null)
                    {
                        // The custom image is scaled to MarkerSize. When CustomMarker is null, the
                        // blank bitmap created above is used and nothing is visible.
                        marker = new Bitmap(plotStyle.CustomMarker,
                                            new Size(plotStyle.MarkerSize, plotStyle.MarkerSize));
                    }
                    break;
            }
            // The drawing surface and stroke pen are released; the marker bitmap stays for the
            // paint loops.
            m.Dispose();
            p.Dispose();
        }

        /// <summary>
        /// fires the myModifyPlotEvent event
        /// </summary>
        /// <returns>-1 on error, 0 on success</returns>
        private int FireEvent()
        {
            // With no subscribers nothing is raised and 0 is returned; handler exceptions are
            // reported and give -1. Callers in this class ignore the result.
            if (myModifyPlotEvent != null)
            {
                try
                {
                    myModifyPlotEvent(this, EventArgs.Empty);
                    return 0;
                }
                catch (Exception e)
                {
                    var mes = ToString() + ".FireEvent";
                    ErrorReport.Report(e, mes);
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Listener method to connect to the myModifyDataEvents of the plotStore and the plotStyle
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the empty EventArgs</param>
        private void OnModifyData(object sender, EventArgs e)
        {
            // Data changes always require a redraw from the tuples.
            modified = true;
            FireEvent();
        }

        private void OnModifyPlotStyle(object sender, EventArgs e)
        {
            // Any style change (color, width, marker) invalidates the cached bitmap.
            modified = true;
            FireEvent();
        }

        /// <summary>
        /// Listenermethod to connect to the myModifyScaleEvent of this plotPad
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the ScaleEvent</param>
        private void OnModifyScale(object sender, EventArgs e)
        {
            // The cast requires scales to pass ScaleEvent arguments. Only scaling events force a
            // redraw; other scale events are still forwarded so listeners repaint, and Paint then
            // reuses the cached bitmap.
            if (((ScaleEvent)e).Type == EScaleEventType.Scaling)
            {
                modified = true;
            }
            FireEvent();
        }


        #endregion
        #region IDisposable Member

        ~Plot()
        {
            // The finalizer reuses Dispose, whose disposed flag keeps objectcount from being
            // decremented twice.
            Dispose();
        }

        /// <summary>
        /// releases the bitmap and the data of this plot
        /// </summary>
        public void Dispose()
        {
            // The guard makes repeated calls harmless: resources are released and the counter is
            // decremented only once.
            if (!disposed)
            {
                objectcount--;
                if (tmpgraphics != null)
                    tmpgraphics.Dispose();
                if (mybitmap != null)
                    mybitmap.Dispose();
                if (marker != null)
                    marker.Dispose();
                if (mypath != null)
                    mypath.Dispose();
                if (data != null)
                    data.Dispose();
                disposed = true;
            }
            // The finalizer is suppressed after an explicit Dispose, since the resources are
            // already released.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Sets the start and stop arrays depending on the values of the scales;
        /// </summary>
        private void SetArrayLimits()
        {
            // Holds the start of the scope window in ticks.
            long minT;
            try
            {
                //marker plots are not optimized
                if (name == Resources.MarkerPlotName)
                {
                    // The plot named by Resources.MarkerPlotName always draws its full list.
                    startindex = 0;
                    stopindex = data.TupelList.Count - 1;
                    return;
                }
                // X(Y)-plot
                switch (manager.Type)
                {
                    case EPlotType.YX:
                        // Start and stop come from the X scale bounds found in the X values, which
                        // the search expects in ascending order.
                        startindex = GetIndex(scaleX.Min);
                        stopindex = GetIndex(scaleX.Max);
                        break;

                    //Y(t)-plot
                    case EPlotType.Yt:
                        // For Y(t) plots the visible window comes from the time scale's tick
                        // bounds.
                        startindex = GetTimeIndex(scale_t.Minticks);
                        stopindex = GetTimeIndex(scale_t.Maxticks);
                        break;

                    //Scope - mode
                    case EPlotType.Scope:
                        // Scope mode shows a window ending now: with a ScopeSpan of 10 seconds it
                        // covers the tuples from 10 seconds ago up to the present.
                        minT = DateTime.Now.Ticks - manager.ScopeSpan.Ticks;
                        startindex = GetTimeIndex(minT);
                        stopindex = GetTimeIndex(DateTime.Now.Ticks);
                        break;
                }
            }
            catch (Exception e)
            {
                // On an exception the indices keep their previous values, or whatever was set
                // before the failure.
                var mes = ToString() + ".SetArrayLimits";
                ErrorReport.Report(e, mes);
            }
        }
        /// <summary>
        /// Gets the plot array index for a given XValue
        /// </summary>
        /// <param name="value">the XValue</param>
        /// <returns>the index</returns>
        private int GetIndex(double value)
        {
            int middle = 0, lower = 0, upper = 0;
            double x;
            try
            {
                // Values at or below the smallest X return 0 without searching.
                if (value <= data.MinimumX)
                    return 0;

                lock (data.TupelList)
                {
                    upper = data.TupelList.Count;
                }

                if (upper <= 0)
                    return 0;
                // Binary search that narrows lower and upper until they differ by 1. For X values
                // 0..7 and value 5.5: middle 4, then 6, then 5, and the search ends at 5, the last
                // index below the value. A value above the maximum ends at Count - 1.
                middle = upper / 2;
                lock(data.TupelList)
                    x = data.TupelList[middle].XValue;

                //binary search for the index
                while (true)
                {
                    // Strict comparison: an X equal to the value moves the upper bound down, so
                    // the search lands before equal entries.
                    if (value > x)
                    {
                        lower = middle;
                        middle += (upper - lower) / 2;
                        lock(data.TupelList)
                            x = data.TupelList[middle].XValue;
                    }
                    else
                    {
                        upper = middle;
                        middle -= (upper - lower) / 2;
                        lock(data.TupelList)
                            x = data.TupelList[middle].XValue;
                    }
                    if (upper - lower <= 1)
                        break;
                }


            }
            catch (Exception e)
            {
                var mes = ToString() + ".GetIndex";
                ErrorReport.Report(e, mes);
            }

            // The result is limited to Count when the search walks to or past the end.
            if (middle >= data.TupelList.Count)
                return data.TupelList.Count;
            return middle;
        }

        /// <summary>
        /// searches the index of the plot-array for a given timestamp
        /// </summary>
        /// <param name="v">the minimum ticks</param>
        /// <returns>the index</returns>
        private int GetTimeIndex(long v)
        {
            long x;
            int middle = 0, lower = 0, upper=0;

            try
            {
                // Times at or before the store's TStart return the first index.
                if (v <= data.TStart.Ticks)
                    return 0;
                lock (data.TupelList)
                {
                    upper = data.TupelList.Count;
                }
                if (upper <= 0)
                    return 0;
                middle = upper / 2;

                lock (data.TupelList)
                    x = data.TupelList[middle].Time.Ticks;

                //binary search for the index
                while (true)
                {
                    // Unlike GetIndex this uses >=, so entries with exactly the searched timestamp
                    // move the lower bound up. For ticks 10, 20, ..., 80 and v = 55 the search
                    // visits 4, 6 and 5 and ends at index 4, the tuple with 50.
                    if (v >= x)
                    {
                        lower = middle;
                        middle += (upper - lower) / 2;
                        lock (data.TupelList)
                            x = data.TupelList[middle].Time.Ticks;
                    }
                    else
                    {
                        upper = middle;
                        middle -= (upper - lower) / 2;
                        lock (data.TupelList)
                            x = data.TupelList[middle].Time.Ticks;
                    }
                    if (upper - lower <= 1)
                        break;
                }


            }
            catch (Exception e)
            {
                var mes = ToString() + ".GetTimeIndex";
                ErrorReport.Report(e, mes);
            }
            // The same limiting to Count as in GetIndex.
            if (middle >= data.TupelList.Count)
                return data.TupelList.Count;
            return middle;
        }

        /// <summary>
        /// Connects the plot to a scale, so that changes to the scale - modifyevent triggers a perint
        /// </summary>
        /// <param name="scale">the scale to connect</param>
        public virtual void ConnectToScale(IScale scale)
        {
            if (scale == null)
                return;

            // The scale's own Scaletype decides which slot it takes; unknown types leave all
            // scales unchanged.
            switch (scale.Scaletype)
            {
                case EScaleType.X:
                    // Comparing as object compares references, so only a different scale instance
                    // moves the handler. Connecting does not set modified or raise the plot event.
                    if ((object)scale != (object)scaleX)
                    {
                        scaleX.ModifyScaleEvent -= OnModifyScale;
                        scaleX = scale;
                        scaleX.ModifyScaleEvent += OnModifyScale;
                    }
                    break;
                case EScaleType.Y:
                    if ((object)scale != (object)scaleY)
                    {
                        scaleY.ModifyScaleEvent -= OnModifyScale;
                        scaleY = scale;
                        scaleY.ModifyScaleEvent += OnModifyScale;
                    }
                    break;
                case EScaleType.t:
                    if ((object)scale != (object)scale_t)
                    {
                        scale_t.ModifyScaleEvent -= OnModifyScale;
                        scale_t = scale;
                        scale_t.ModifyScaleEvent += OnModifyScale;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the off-screen bitmap at the manager's current display size and DPI; call it
        /// after the display area changes size.
        /// </summary>
        public virtual void UpdateDrawingRegion()
        {
            //our drawing surface:
            if (tmpgraphics != null) tmpgraphics.Dispose();
            // The graphics object is disposed before the bitmap it draws on, and a new one is
            // created for the new bitmap.
            if (mybitmap != null) mybitmap.Dispose();
            mybitmap = new Bitmap(manager.DisplayRect.Width, manager.DisplayRect.Height);
            mybitmap.SetResolution(manager.DpiX, manager.DpiY);
            tmpgraphics = Graphics.FromImage(mybitmap);

        }

        /// <summary>
        /// saves the plot to a file. This includes the plot-style but not the scales. Scales can be saves using
        /// a scale XMLFileSeralizer
        /// </summary>
        /// <param name="filename">the filename</param>
        public virtual void SaveToFile(string filename)
        {
            FileStream fs = null;
            BinaryWriter b = null;
            try
            {
                // Status messages go out through manager.Parent before and after saving.
                manager.Parent.SendUserMessage(Resources.UserMessageSave);
                fs = new FileStream(filename, FileMode.Create);
                b = new BinaryWriter(fs);
                // Style record order: name, line color as A, R, G, B bytes, line style as enum
                // name text, line width, marker color as A, R, G, B bytes, marker size, marker
                // type as enum name text.
                b.Write(Name);
                b.Write(plotStyle.LineColor.A);
                b.Write(plotStyle.LineColor.R);
                b.Write(plotStyle.LineColor.G);
                b.Write(plotStyle.LineColor.B);
                b.Write(plotStyle.LineStyle.ToString());
                b.Write(plotStyle.LineWidth);
                b.Write(plotStyle.MarkerColor.A);
                b.Write(plotStyle.MarkerColor.R);
                b.Write(plotStyle.MarkerColor.G);
                b.Write(plotStyle.MarkerColor.B);
                b.Write(plotStyle.MarkerSize);
                b.Write(plotStyle.MarkerType.ToString());
               
            }
            catch (Exception e)
            {
                var mes = ToString() + ".SaveToFile";
                ErrorReport.Report(e, mes);
            }
            finally
            {
                if(fs != null)
                    fs.Close();
                if(b != null)
                    b.Close();
            }
            // This part runs even when writing the style file failed, since the first block
            // reports its errors and continues.
            try
            {
                //ok now we save the plot-array
                int extension = filename.Length - Path.GetExtension(filename).Length;
                filename = filename.Substring(0, extension);
                filename += Resources.PlotDataFileExtension;
                fs = new FileStream(filename, FileMode.Create);
                b = new BinaryWriter(fs);
                // The count comes first, then XValue, YValue and Time.Ticks for each tuple.
                // The list is locked, so points added or trimmed meanwhile wait for the save.
                lock (data.TupelList)
                {
                    b.Write(data.TupelList.Count);
                    for (extension = 0; extension < data.TupelList.Count; extension++)
                    {
                        b.Write(data.TupelList[extension].XValue);
                        b.Write(data.TupelList[extension].YValue);
                        b.Write(data.TupelList[extension].Time.Ticks);
                    }
                }
                // The finished message is sent only when the tuple file was written without an
                // exception.
                manager.Parent.SendUserMessage(Resources.UserMessageSavingFinished);
            }
            catch (Exception e)
            {
                var mes = ToString() + " SaveToFile ";
                ErrorReport.Report(e, mes);
            }
            finally
            {
                // The writer and stream are closed here whether or not writing succeeded.
                if (b != null)
                    b.Close();
                if (fs != null)
                    fs.Close();
            }
        }
    }
}
