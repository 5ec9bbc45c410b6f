/*
 * Manages one plotting surface. It owns the axis scale lists for X, Y and time, and a list of
 * plots whose first entry is a hidden marker plot. It also owns an off-screen buffer that
 * everything is drawn into before it is copied to the target Graphics. Setters and plot changes
 * set the modified flag and raise ModifyPlotManagerEvent. Paint starts a foreground thread whose
 * PaintOnce either copies the buffer again or, when modified, fits the scales, redraws the plots
 * and axes, and copies; requests during a running paint fold into one extra pass through
 * PaintAgain. A timer arms at each paint and, if a pass is still drawing after PaintTimeOut
 * seconds, calls Reset to stop further passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Timers;

namespace BelneFen
{   
    /// <summary>
    /// Serializable so SaveToFile can write the whole manager. Fields marked NonSerialized (the
    /// Graphics, the buffer and its context, the paint thread, the lock, the flags, the timer and
    /// the event) are left out and come back null or false after deserialization, since field
    /// initializers do not run then.
    /// </summary>
    [Serializable]
    public class PlotManager: IPlotManager, IDisposable
    {
        /// <summary>
        /// Appended to the default name in the first constructor, so a count of 3 gives the
        /// resource name followed by "3"; the copy constructor takes the source's name instead.
        /// </summary>
        public static int objectcount = 0; // used for identifying a plotmanager

        // *********************************** Event *********

        [field: NonSerialized]
        public event ModifyPlotManagerEventHandler ModifyPlotManagerEvent;

        // *********************************** Attribute *********
        public static int DefaultTimeOut = 90; // (sec)Timeout to abort the paint-routine            

        /// <summary>
        /// One list per axis kind. The constructors and Clear put one scale into each, and
        /// RemoveScale never removes index 0, so index 0 of each list is read below without a count
        /// check.
        /// </summary>
        private List<IScale> scalesX = null;
        private List<IScale> scalesY = null;
        private List<IScale> scalest = null;
        /// <summary>
        /// Plots in draw order. Index 0 is the marker plot: RemovePlot never removes it, and
        /// SetMarker, DeleteMarker and ClearMarker address it as plots[0].
        /// </summary>
        private List<IPlot> plots = null;             
    
        /// <summary>
        /// Summed text extents over all scales of each kind, recomputed by Update on every full
        /// paint and exposed read-only.
        /// </summary>
        private float totalTextWidthYAxis = 0;
        private float totalTextHeightXAxis = 0;
        private float totalTextHeight_tAxis = 0;
               
        /// <summary>
        /// True when the next PaintOnce must rebuild the buffer; false lets it copy the last image
        /// again. Starts true so the first paint draws in full.
        /// </summary>
        private bool modified = true;
        /// <summary>
        /// Set once by Dispose; Paint and PaintAgain stop starting passes once it is set.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Resolution of the Graphics given to a constructor; UpdateDrawingRegion does not refresh
        /// these two values.
        /// </summary>
        private float dpiX = 0;
        private float dpiY = 0;
        [NonSerialized] private Graphics gdi = null;

        /// <summary>
        /// Picks which scale lists Update fits and DrawScales draws: X with Y for YX, or Y with
        /// time for Yt and Scope.
        /// </summary>
        private EPlotType type = EPlotType.YX;
        /// <summary>
        /// Context and buffer are allocated for the display rectangle; drawing goes to
        /// gdibuffer.Graphics and Render copies the result to gdi.
        /// </summary>
        [NonSerialized]private BufferedGraphicsContext currentContext = null;        
        [NonSerialized]private BufferedGraphics gdibuffer = null;

        private System.Drawing.Color backcolor;                        
        /// <summary>
        /// Foreground thread running PaintStart. Paint makes a new one for every started paint;
        /// Dispose and Reset join whichever is the latest.
        /// </summary>
        [NonSerialized]private Thread PaintThread = null;
        /// <summary>
        /// Guards painting and repaint between Paint on caller threads and PaintAgain on the paint
        /// thread.
        /// </summary>
        [NonSerialized]private object paintlock = new object();
        [NonSerialized]private bool painting = false;     // a paint thread runs or is about to
        [NonSerialized]private bool repaint = false;      // a paint was asked for while one ran
                        
        /// <summary>
        /// Region the manager draws in; set by the constructors and UpdateDrawingRegion, and a
        /// different value set through DisplayRect marks a full redraw.
        /// </summary>
        private System.Drawing.Rectangle displayRect;        

        /// <summary>
        /// When true, every change in a subscribed plot starts a paint through OnModifyPlot. Reset
        /// clears it.
        /// </summary>
        private bool autorefresh = true;

        private string name = "";

        [NonSerialized]
        private PlotPad parent = null;
        private Font managerfont = null;
        private System.Drawing.Color managercolor;
        /// <summary>
        /// Shown time span for the Scope type; starts at Scale.DefaultScopeSpan in the first
        /// constructor.
        /// </summary>
        private TimeSpan scopespan;
        
        /// <summary>
        /// Paint returns at once while false. Reset clears it until the running paint thread has
        /// ended.
        /// </summary>
        private bool paintingenabled = true;        
        /// <summary>
        /// True only while PaintOnce is inside its drawing; the watchdog reads it to tell a stuck
        /// pass from an idle timer.
        /// </summary>
        private bool ispainting = false;
        /// <summary>
        /// Fixed at 13 in this class; it is only read through Precision.
        /// </summary>
        private int precision = 13;
        private bool optimize = true;
        /// <summary>
        /// The first plot in the list, drawn as crosses for points the user sets by clicking.
        /// </summary>
        private IPlot marker = null;

        // Watchguard
        private bool watchdog = true;
        /// <summary>
        /// Multiplied by 1000 for the timer interval, so the default 90 gives 90000 milliseconds.
        /// </summary>
        private int painttimeout = DefaultTimeOut; // in Sekunden        
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, apart from the paint and UI
        /// threads.
        /// </summary>
        [NonSerialized] private System.Timers.Timer timer=null;
        /// <summary>
        /// Set by timer_Elapsed when a pass was still drawing at expiry; PaintOnce clears it at the
        /// start of each pass.
        /// </summary>
        private bool timeout = false;

        // ******************************* Properties *************************

        public bool Watchdog
        {
            get { return watchdog;  }
            set 
            { 
                watchdog = value;                
                if (timer != null)
                { 
                    // This only switches the timer on or off now. Each paint arms it again while
                    // Watchdog is true.
                    timer.Enabled = watchdog ; 
                }
            }
        }
       
        public int PaintTimeOut
        {
            get { return painttimeout; }
            set
            {
                painttimeout = value;
                if ( timer!=null)
                {
                    // The timer is stopped while its interval changes and put back to its earlier
                    // state afterwards, so an armed countdown starts over with the new length.
                    bool enabled = timer.Enabled;
                    timer.Enabled = false;
                    timer.Interval = painttimeout * 1000; // in Millisek                    
                    timer.Enabled = enabled;
                }
            }
        }
        // scopespan: used in EPlotype.Scope
        public TimeSpan ScopeSpan
        {
            get { return scopespan; }            
            set
            {
                // An equal span changes nothing and raises no event.
                if (value != scopespan)
                {
                    modified = true;
                    scopespan = value;
                    FireEvent();
                }
            }
        }

        /// <summary>
        /// Not serialized, so after loading it stays null until set again; LoadPlot and
        /// CopyToClipBoard call into it.
        /// </summary>
        public PlotPad Parent
        {
            get { return parent; }
            set
            {
                parent = value;
            }
        }
        
        public bool Optimize
        {
            get { return optimize; }
            set
            {
                if (value != optimize)
                {
                    optimize = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// Read-only; only the constructor's field initializer sets it.
        /// </summary>
        public int Precision
        {
            get { return precision; }
        }

        public List<IPlot> Plots
        {
            get { return plots;  }
            set
            { 
                // Setting the same list instance counts as no change. Handlers move from the old
                // list to the new one, so only plots in the current list mark the manager
                // modified.
                if (value != plots)
                {
                    for ( int i = 0; i < plots.Count; i++) plots[i].myModifyPlotEvent -=   new ModifyPlotEventHandler  ( OnModifyPlot );                
                    for ( int i = 0; i < value.Count; i++) value[i].myModifyPlotEvent +=   new ModifyPlotEventHandler  ( OnModifyPlot );
                    plots = value;
                    modified = true;
                    FireEvent();
                }
            }
        }

        public List<IScale > ScalesX
        {
            get { return scalesX; }
            // Unlike most setters here these fire the event and mark a redraw even when the same
            // list is set again.
            set { scalesX = value; modified = true; FireEvent(); }
        }

        public List<IScale > ScalesY
        {
            get { return scalesY; }
            set { scalesY = value; modified = true; FireEvent(); }
        }

        public List<IScale> Scalest
        {
            get { return scalest; }
            set { scalest = value; modified = true; FireEvent(); }
        }

        public System.Drawing.Color Backcolor
        {
            get { return backcolor;  }
            set 
            { 
                if (value != backcolor)
                {
                    backcolor = value;
                    modified = true; 
                    FireEvent ();
                }
            }
        }
        /// <summary>
        /// Setting it raises no event and starts no paint; the next Paint decides from it whether
        /// to redraw or only copy.
        /// </summary>
        public bool Modified
        {
            get { return modified; }
            set { modified = value; }
        }
                      
        public System.Drawing.Rectangle DisplayRect
        {
            get { return displayRect;  }            
            set 
            {
                if (value != displayRect)
                {
                    displayRect = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        public float DpiX
        {
            get { return dpiX; }          
        }
        public float DpiY
        {
            get { return dpiY; }          
        }
        /// <summary>
        /// PaintOnce draws into and renders from whatever buffer is set here.
        /// </summary>
        public BufferedGraphics GDIbuffer
        {
            get { return gdibuffer; }            
            set
            {
                if (value != gdibuffer)
                {
                    gdibuffer = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        public Graphics GDI
        {
            get { return gdi; }           
        }       
        public EPlotType Type
        {
            get { return type; }
            set
            {
                if (value != type)
                {
                    bool refresh = this.autorefresh; // Refresh soll wiederhergestellt werden
                    // Reset waits for the running paint and leaves autorefresh false, which is why
                    // the value is saved above and restored after the type changes.
                    Reset();
                    this.type = value;
                    this.autorefresh = refresh;
                    modified = true;
                
                    FireEvent();
                }                
            }
        }
        public float TotalTextWidthYAxis
        {
            get { return totalTextWidthYAxis; }        
        }
        public float TotalTextHeightXAxis
        {
            get { return totalTextHeightXAxis; }        
        }
        public float TotalTextHeight_tAxis
        {
            get { return totalTextHeight_tAxis; }
        }
        public bool AutoRefresh
        {
            get { return autorefresh; }
            set {
                // Only a real change raises the event.
                if (value != autorefresh)
                {
                    autorefresh = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        public string Name
        {
            get { return name; }
        }
        // if PaintingEnable == false then the painting is disabled
        // but data can be changed and modified are saved.
        public bool PaintingEnabled
        {
            get { return paintingenabled; }
            set 
            {
                // Raises no event and starts no paint; a request made while it was false is
                // dropped, not queued.
                this.paintingenabled = value;                
            }
        }     
        /// <summary>
        /// Read by the watchdog on another thread; true only during a pass's drawing.
        /// </summary>
        public bool IsPainting
        {
            get { return ispainting; }            
        }
        // A Plot can have own Fonts
        public Font ManagerFont
        {
            get { return managerfont; }
            set
            {
                if (value != managerfont)
                {
                    modified = true;
                    managerfont = value;
                    FireEvent();
                }
            }
        }  
        public System.Drawing.Color ManagerColor
        {
            get { return managercolor; }
            set
            {
                if (value != managercolor)
                {
                    modified = true;
                    managercolor = value;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// True after the watchdog found a pass still drawing when the timeout elapsed; cleared
        /// when the next pass starts.
        /// </summary>
        public bool TimeOut
        {
            get { return timeout;  }
        }

        // ************************ Methods *************************        
        public PlotManager( Graphics graphics, System.Drawing.Rectangle r, PlotPad parent)
        {
            // With a parent pad the colors and font follow the pad; without one they fall back to
            // white, the default system font and the button face color.
            if (parent != null)
            {
                this.parent = parent;
                backcolor   = parent.BackColor;
                managerfont = parent.TextFont;
                managercolor = parent.BackColor;
            }
            else
            {
                backcolor   = System.Drawing.Color.White;
                managerfont = System.Drawing.SystemFonts.DefaultFont;
                managercolor = System.Drawing.SystemColors.ButtonFace;
            }
            scopespan = Scale.DefaultScopeSpan;
            name = Properties.Resources.DefaultPlotManagerName + objectcount.ToString();
            
            modified = true;
            paintingenabled = true;
            optimize = true;
            displayRect   = new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height);

            this.dpiX = graphics.DpiX;
            this.dpiY = graphics.DpiY;
            this.gdi = graphics;
            this.type = EPlotType.YX;
            
            currentContext = BufferedGraphicsManager.Current;
            // The buffer covers r in the coordinate space of graphics; the HighSpeed settings
            // favour drawing speed over smoothing.
            gdibuffer = currentContext.Allocate(gdi, r);

            gdibuffer.Graphics.CompositingMode = CompositingMode.SourceOver;
            gdibuffer.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
            gdibuffer.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
            
                        
            this.plots = new List<IPlot>();

            // Assigning through the properties raises ModifyPlotManagerEvent each time, but no
            // handler can be attached while the constructor is still running.
            this.ScalesX = new List<IScale>();
            Scale scalex = new Scale  (this, EScaleType.X);            
            this.ScalesX.Add(scalex);

            this.ScalesY = new List<IScale>();
            Scale scaley = new Scale(this, EScaleType.Y);            
            this.ScalesY.Add(scaley);

            this.Scalest = new List<IScale>();
            Scale scalet = new Scale(this, EScaleType.t);            
            this.Scalest.Add(scalet);

            // Marker ist immer der erste im Plot
            marker = new Plot(this, Properties.Resources.MarkerPlotName );
            // The marker draws crosses only, with no connecting line, and stays hidden until
            // SetMarker shows it.
            marker.PlotStyle.LineStyle = ELineStyle.NoLine;
            marker.PlotStyle.MarkerType = EMarkerType.Cross;
            marker.PlotStyle.MarkerSize = PlotStyle.DefaultMarkerSize;
            marker.PlotStyle.MarkerColor = Color.Black ;
            // Added before any other plot so it takes index 0. It is not subscribed to
            // OnModifyPlot, so changes to it alone start no paint.
            plots.Add(marker);
            marker.Showplot=false;
            
            // Background Thread: Repainter (avoids Hanging Applications)
            this.PaintThread = new Thread(PaintStart); //Thread.Start!!!    
            // This thread is created but not started here. Paint makes and starts a fresh one each
            // time, and Join on this unstarted one throws ThreadStateException, which Dispose and
            // Reset catch.
            this.PaintThread.IsBackground = false; // so the system does not close the thread in the case there is a sudden exit            
            
            // Thread watchguard
            this.timer = new System.Timers.Timer(painttimeout * 1000);
			// The timer stays off until a paint arms it.
			this.timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
			this.timer.Enabled = false;            
        }
        
        /// <summary>
        /// Builds a copy of another manager for a new Graphics and rectangle. Scales and plots are
        /// cloned, each cloned plot is subscribed to OnModifyPlot, and each clone is then bound to
        /// the cloned scales that match its source's scales by position.
        /// </summary>
        public PlotManager(Graphics graphics, System.Drawing.Rectangle r, IPlotManager manager)
        {            
            parent = manager.Parent;
            managerfont = manager.ManagerFont;
            name = manager.Name;
            optimize = manager.Optimize;
            backcolor = manager.Backcolor;
            paintingenabled = manager.PaintingEnabled;
            
            modified = manager.Modified;
            scopespan = new TimeSpan (manager.ScopeSpan.Ticks);            
            
            displayRect = new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height);
           
            this.gdi = graphics;
            this.dpiX = graphics.DpiX;
            this.dpiY = graphics.DpiY;
            this.type = manager.Type;
            
            currentContext = BufferedGraphicsManager.Current;
            gdibuffer = currentContext.Allocate(gdi, r);

            gdibuffer.Graphics.CompositingMode = CompositingMode.SourceOver;
            gdibuffer.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
            gdibuffer.Graphics.SmoothingMode = SmoothingMode.HighSpeed;

            ScalesX = new List<IScale>();
            ScalesY = new List<IScale>();
            Scalest = new List<IScale>();
            // The scale counter is advanced by the number of source scales, so one t, two X and
            // one Y scale add 4.
            Scale.objectcount += manager.Scalest.Count + manager.ScalesX.Count +manager.ScalesY.Count;
            for (int i = 0; i < manager.Scalest.Count; i++)  scalest.Add(new Scale(this, manager.Scalest[i]));
            for (int i = 0; i < manager.ScalesX.Count; i++)  scalesX.Add(new Scale(this, manager.ScalesX[i]));
            for (int i = 0; i < manager.ScalesY.Count; i++)  scalesY.Add(new Scale(this, manager.ScalesY[i]));

            plots   = new List<IPlot>();
            for (int i = 0; i < manager.Plots.Count; i++)
            {
                IPlot p = new Plot(this ,manager.Plots[i]);
                p.myModifyPlotEvent += new ModifyPlotEventHandler(OnModifyPlot );
                plots.Add(p);
            }
            // die Zeiger soll die neuen Scales ansprechen!
            for (int i = 0; i < manager.Plots.Count; i++)
            {
                // Clone i matches source plot i because they were added in the same order. A
                // source plot on position j of a source list is connected to the clone at position
                // j, so a plot on ScalesY[1] ends on this copy's scalesY[1].
                for ( int j = 0; j < manager.Scalest.Count;j++)   if (manager.Plots[i].Scale_t == manager.Scalest[j]) plots[i].ConnectToScale(scalest[j]);
                for ( int j = 0; j < manager.ScalesX.Count;j++)   if (manager.Plots[i].ScaleX  == manager.ScalesX[j]) plots[i].ConnectToScale(scalesX[j]);
                for ( int j = 0; j < manager.ScalesY.Count;j++)   if (manager.Plots[i].ScaleY  == manager.ScalesY[j]) plots[i].ConnectToScale(scalesY[j]);
            }

            // Background Thread: Repainter (avoids Hanging Applications)
            this.PaintThread = new Thread(PaintStart); //Thread.Start!!!
            this.PaintThread.IsBackground = false;

            // Thread watchguard
            this.timer = new System.Timers.Timer(painttimeout * 1000);
			this.timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
			this.timer.Enabled = false;            

            // The copy's own first plot is its marker. Hiding it asks for a paint, which needs
            // the paint thread and the timer above.
            marker = plots[0];
            marker.Showplot = false;
        }
        // transmits the new Size of the Plox to the child plots
        public void UpdateDrawingRegion( Graphics graphics , System.Drawing.Rectangle r )
        {
            // The previous Graphics and buffer are disposed before new ones take their place, so
            // the Graphics handed in earlier must not be used after this call.
            displayRect = new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height);
            gdi.Dispose(); gdibuffer.Dispose();
            gdi = graphics;
            currentContext = BufferedGraphicsManager.Current;
            gdibuffer = currentContext.Allocate(gdi, r);
            gdibuffer.Graphics.CompositingMode = CompositingMode.SourceOver;
            gdibuffer.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
            gdibuffer.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
            
            // Each plot recomputes its own region once the new buffer exists.
            for (int i = 0; i < plots.Count; i++) plots[i].UpdateDrawingRegion();
        }
        /// <summary>
        /// Adds a scale of the given kind and, when a plot is given, binds that plot to it. It
        /// raises ModifyPlotManagerEvent; the modified flag is left as it is.
        /// </summary>
        public virtual void AddScale(EScaleType type, IPlot plot)
        {
            // A running paint holds this lock; a scale added in its middle has not been updated
            // and would make DrawScales loop without end.
            lock (gdi)
            switch (type)
            {
                case (EScaleType.X):
                    Scale scalex = new Scale(this, EScaleType.X);
                    this.ScalesX.Add(scalex);
                    if (plot != null) plot.ScaleX = scalex;
                    break;

                case (EScaleType.Y):
                    Scale scaley = new Scale(this, EScaleType.Y);
                    this.ScalesY.Add(scaley);
                    if (plot != null) plot.ScaleY = scaley;
                    break;

                case (EScaleType.t):
                    Scale scalet = new Scale(this, EScaleType.t);
                    this.Scalest.Add(scalet);
                    if (plot != null) plot.Scale_t = scalet;                    
                    break;
            }
            FireEvent();
        }
        /// <summary>
        /// Entry for every repaint request, with an event-handler signature. It returns at once
        /// when disposed or disabled; otherwise it either starts a new paint thread or records one
        /// more pass.
        /// </summary>
        public virtual void Paint ( object sender,  EventArgs e)
        {                 
            try
            {
                if ((disposed == true ) || (paintingenabled == false)) return;
                lock (paintlock)
                {
                    // A paint request that arrives while a paint is still running makes that
                    // paint run once more when it ends. Requests from the paint itself are not.
                    if ( painting == true ) { repaint |= (Thread.CurrentThread != PaintThread); return; } // Painting ist noch nicht fertig!!              
                    // Set under the lock before the thread starts, so a second caller sees a paint
                    // in progress even before PaintOnce begins.
                    painting = true;
                    this.PaintThread = new Thread(PaintStart); //Thread.Start!!!
                    this.PaintThread.IsBackground = false;
                    // Start returns at once; the caller does not wait for drawing to finish.
                    PaintThread.Start(); // -> PaintStart();
                }
            }
            catch (Exception exn) 
            {
                string routine = this.ToString() + ".Paint" ;
                ErrorReport.Report ( exn, routine );
                return ; // abort Thread
            }            
        }
        /// <summary>
        /// Runs one pass and repeats while PaintAgain reports a pending request, so any number of
        /// requests during one pass cost only one extra pass.
        /// </summary>
        private void PaintStart()
        {
            do PaintOnce(); while (PaintAgain());
        }
        private bool PaintAgain()
        {
            lock (paintlock)
            {
                // The loop ends, and painting turns false, when no request came or painting was
                // disabled or the manager disposed; Reset during a pass makes this return false
                // even with a request pending. After that the next Paint starts a new thread.
                painting = repaint && paintingenabled && !disposed;
                // The paint asked for meanwhile may bring a change that came after this paint
                // fitted its scales, and whose modified flags it then cleared, so it redraws the
                // scales and every plot, as after Refresh.
                if (repaint)
                {
                    modified = true;
                    for (int i = 0; i < plots.Count; i++) plots[i].Modified = true;
                }
                repaint = false;
                return painting;
            }
        }
        private void PaintOnce()
        {            
            int i = 0;            

            try
            {
				// Painting locks the current Graphics object, so two paint threads cannot render
				// into it at the same time. The finally below always releases the lock, even when
				// drawing throws. The lock is released on the object it was taken on, even when
				// UpdateDrawingRegion has replaced gdi meanwhile.
				Graphics locked = gdi;
				Monitor.Enter(locked);
                try
                {   
                    // The watchdog is armed at the start of every paint while Watchdog is true.
                    // The outer finally disarms it.
                    timer.Enabled = watchdog; //Watchguard starten                    
                    timeout = false; //Watchguard zurücksetzen!          
                    ispainting = true;   
                    // ~~~~~~~ Some Preparation Work ~~~~~~
                    i = 0;
                    // With no change since the last full pass, only the buffered image is copied
                    // to the target again.
                    if (modified == false) // no change since last paint
                    {
                        gdibuffer.Render(gdi);
                    }
                    else // optimize, avoid to paint again if there was no modification                    
                    {
                        // ~~~~~~~ PREPARE DRAWING ~~~~~~~~~
                        // MUST be called periodicly in the drawing thread
                        // This is to early if called directly after changing the plot parameters!!
                        // Shall be executed just before painting!!
                        Update(); // Achtung!! Bei Autoscale wird gdi regelmäßig in Update geändert!!!
                        // Cleared before drawing, so a change made while the plots are drawn
                        // leaves modified set for the next paint.
                        modified = false;
                        // ~~~~~ Paint The Image on the BufferGraphics ~~~~~~~~~
                        // erase screen                                                                        
                        gdibuffer.Graphics.Clear  (backcolor);
                        // draw the plots
                        i = 0; 
                        // Plots draw in list order, so later plots cover earlier ones and the
                        // marker at index 0 lies underneath. The scales are drawn after all plots,
                        // so the axes lie on top.
                        for (i = 0; i < plots.Count; i++)
                        {
                            plots[i].Paint ();
                        }
                        // ~~~~~ DRAW THE AXIS ~~~~~~~~~~~~~~
                        DrawScales();                        
                        // Paint finished !
                        // copy the screen                                               
                        gdibuffer.Render(gdi);
                    }                   
                }
                finally
                {
                    Monitor.Exit(locked);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception  exn)
            {
                // A failed redraw is done again in full on the next paint.
                modified = true;
                string routine = this.ToString() + ".PaintStart" ;
                ErrorReport.Report ( exn, routine );
            }
            finally
            {
                // Runs on every exit path, so the watchdog stops and IsPainting turns false even
                // after an exception.
                ispainting = false;
                timer.Enabled = false;                
            }
        }
        /// <summary>
        /// Draws only the scale lists that belong to the plot type; a type not listed draws no
        /// axes.
        /// </summary>
        private void DrawScales()
        {
            switch (type)
            {
                case (EPlotType.YX):
                    for (int k = 0; k < scalesX.Count; k++)  scalesX[k].DrawScale();                                        
                    for (int k = 0; k < scalesY.Count; k++)  scalesY[k].DrawScale();                                        
                    break;
                case (EPlotType.Yt):
                    for (int k = 0; k < scalesY.Count; k++)  scalesY[k].DrawScale();                                        
                    for (int k = 0; k < scalest.Count; k++)  scalest[k].DrawScale();                                        
                    break;
                case (EPlotType.Scope):
                    for (int k = 0; k < scalesY.Count; k++)  scalesY[k].DrawScale();                                        
                    // Scope mode draws just the first time scale, even when more time scales are
                    // in the list.
                    scalest[0].DrawScale(); // always only one
                    break;
            }
        }
        /// <summary>
        /// Fits the scales before drawing. The scales of the active kinds update, the text extents
        /// of every scale are summed into the totals, and the active scales update a second time
        /// once the totals hold their new values.
        /// </summary>
        private void Update()
        {
            try
            {
                // prepare all Registers for painting                                     
                // determine all scales that have registers that have to be updated
                List<IScale> yscales = ScalesY;
                // A type not matched below keeps this empty list, so only the Y scales update.
                List<IScale> tscales = new List<IScale>();
                switch (type)
                {
                    case ( EPlotType.YX): tscales = ScalesX; break;
                    case ( EPlotType.Yt): tscales = Scalest; break;
                    case ( EPlotType.Scope): tscales = Scalest; break;
                }
                for (int i = 0; i < yscales.Count; i++)  yscales[i].Update();                
                for (int i = 0; i < tscales.Count; i++)  tscales[i].Update();

                lock (this) // SYNCHRON
                {
                    totalTextHeightXAxis = 0.0f;
                    // All X and t scales are summed whatever the type. For the Y axis, two scales
                    // with text widths 30 and 25 give a totalTextWidthYAxis of 55.
                    for (int i = 0; i < scalesX.Count; i++) totalTextHeightXAxis += ScalesX[i].GetMaxTextHeight();
                    totalTextHeight_tAxis = 0.0f;
                    for (int i = 0; i < scalest.Count; i++) totalTextHeight_tAxis += Scalest[i].GetMaxTextHeight();
                    totalTextWidthYAxis = 0.0f;
                    for (int i = 0; i < scalesY.Count; i++)
                    {
                         totalTextWidthYAxis += ScalesY[i].GetMaxTextWidth();
                    }
                } // SYNCHRON

                for (int i = 0; i < yscales.Count; i++)  yscales[i].Update();                
                for (int i = 0; i < tscales.Count; i++)  tscales[i].Update();
            }
            catch (Exception exn)
            {
                // Errors are reported and swallowed, so PaintOnce goes on drawing with whatever
                // state the scales hold.
                string routine = this.ToString() + ".Update";
                ErrorReport.Report(exn, routine);
            }            
        }
        /// <summary>
        /// Informs the Printer of this PlotManager / PlotPad that something may have changed.
        /// After that the Printer has to decide wether to repaint or not
        /// </summary>
        /// <returns>
        /// 0 : no error
        /// not 0: something went wrong
        /// </returns>
        private int FireEvent()
        {
            if ( ModifyPlotManagerEvent != null )
            {
                try
                {
                    // Handlers run synchronously on the caller's thread; the first handler that
                    // throws stops the rest of the invocation list.
                    ModifyPlotManagerEvent ( this, EventArgs.Empty );
                    return 0; // no error
                }
                catch ( Exception exn )
                {
                    string routine = this.ToString() + " FireEvent";
                    ErrorReport.Report ( exn, routine );
                    return -1; // do not repaint                    
                }                
            }
            else return 0; // no error                
        }        
        // ********************************************************
        ~PlotManager()
        {
            // Runs Dispose from the finalizer thread when it was not called before; Dispose
            // otherwise suppresses finalization.
            Dispose();
        }
        public virtual void RemoveScale(EScaleType scaletype, int index)
        {            
            // Negative indices act as their absolute value, so -2 removes index 2; int.MinValue
            // makes Math.Abs throw OverflowException.
            int i = Math.Abs(index);
            switch ( scaletype)
            {
                case (EScaleType.X):
                    // Index 0 is never removed, and indices past the end are ignored. Plots on the
                    // removed scale move to the first scale of that kind: with three Y scales,
                    // index 2 removes the last and rebinds its plots to scalesY[0].
                    if ((i <= (scalesX.Count - 1)) && (i != 0))
                    {
                        for (int j = 0; j < plots.Count; j++) if (plots[j].ScaleX == scalesX[i]) plots[j].ScaleX = scalesX[0];
                        scalesX.RemoveAt(i);
                    }
                    break;
                case ( EScaleType.Y):
                    if ((i <= (scalesY.Count - 1)) && (i != 0))
                    {
                        for (int j = 0; j < plots.Count; j++) if (plots[j].ScaleY == scalesY[i]) plots[j].ScaleY = scalesY[0];
                        scalesY.RemoveAt(i);
                    }
                    break;
                case (EScaleType.t ) :
                    if ((i <= (scalest.Count - 1)) && (i != 0))
                    {
                        for (int j = 0; j < plots.Count; j++) if (plots[j].Scale_t == scalest[i]) plots[j].Scale_t = scalest[0];
                        scalest.RemoveAt(i);
                    }
                    break;
            }
            // The event fires even when nothing was removed.
            FireEvent();
        }
        public void Dispose()
        {
            try
            {   // avoid nested deletion
                if (!disposed)
                {
                    // Set first, so a later call or the finalizer does nothing more, and so Paint
                    // and PaintAgain stop starting passes.
                    disposed = true;
                    paintingenabled = false;                                        

                    if (PaintThread != null)
                    {
                        try
                        {
                            // Waits for the latest paint thread, including any extra passes it
                            // runs, before the plots, scales and Graphics it draws with are
                            // disposed.
                            PaintThread.Join();
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (ThreadStateException)    // never started: no paint to wait for
                        { }
                    }
                    for (int i = 0; i < plots.Count; i++)  // Delete the pointers to this object
                    {
                        if (plots[i] != null) plots[i].Dispose();
                    }                                                            
                    for (int i = 0; i < scalesX.Count; i++)
                    {
                        if (scalesX[i] != null) ((Scale)scalesX[i]).Dispose();
                    }
                    for (int i = 0; i < scalesY.Count; i++)
                    {
                        if (scalesY[i] != null) ((Scale)scalesY[i]).Dispose();
                    }
                    for (int i = 0; i < scalest.Count; i++)
                    {
                        if (scalest[i] != null) ((Scale)scalest[i]).Dispose();
                    }
                    // This disposes the Graphics passed to the constructor or to
                    // UpdateDrawingRegion, along with the buffer and the timer.
                    if (gdi != null) gdi.Dispose(); // Delete the picture buffer                    
                    if (gdibuffer != null) gdibuffer.Dispose(); // Delete the picture buffer                    
                    if (timer != null) timer.Dispose() ;                    
					System.GC.SuppressFinalize(this);
                }
            }
            catch (Exception exn)
            {
                string routine = this.ToString() + ".Dispose" ;
                ErrorReport.Report ( exn, routine );
            }
        }

        // ************************* Plot Manager *************************
        public virtual IPlot AddPlot (string name)
        {
            // Names are unique: a name already in the list returns null and adds nothing.
            for ( int i = 0; i < plots.Count; i++ ) if ( plots[i].Name == name ) return null;

            IPlot plot = new Plot(this, name);
            // Subscribed so that changes to the new plot set modified and, with AutoRefresh, start
            // a paint.
            plot.myModifyPlotEvent += new ModifyPlotEventHandler(OnModifyPlot);
            plots.Add(plot);
            modified = true;
           
            FireEvent();

            return plot;
        }
        public virtual IPlot AddPlot ( )
        {            
            // The name uses Plot's instance counter, giving "Plot-#7" when it is 7; if that name
            // is taken, the overload below returns null.
            string strname = "Plot-#" + Plot.objectcount.ToString ();
            return AddPlot(strname);            
        }
        public virtual IPlot AddPlot (IPlot plot)
        {
            for ( int i = 0; i < plots.Count; i++ ) if ( plots[i].Name == plot.Name ) return null;

            // The list receives a copy bound to this manager. The method returns that copy, so
            // changes to it show.
            IPlot p =  new Plot (this, plot);
            plots.Add(p);
            p.myModifyPlotEvent += new ModifyPlotEventHandler ( OnModifyPlot );
            modified = true;
            
            FireEvent();

            return p;            
        }
        /// <summary>
        /// Unlike the named overloads this performs no duplicate-name check. The store is attached
        /// before the plot joins the list.
        /// </summary>
        public virtual IPlot AddPlot (IDataStore store)
        {           
            string strname = "Plot-#" + Plot.objectcount.ToString ();
            IPlot plot = new Plot(this, strname);
            plot.myModifyPlotEvent += new ModifyPlotEventHandler ( OnModifyPlot );
            plot.Data = store;
            plots.Add(plot);
            modified = true;
            
            FireEvent();

            return plot;            
        }
        public virtual IPlot GetPlot(string name)
        {
            // Returns the first plot with that name, or null.
            for (int i = 0; i < plots.Count; i++)  if (plots[i].Name == name) return plots[i];
            return null;
        }
        /// <summary>
        /// Compares by reference. If the same plot is listed twice the last index wins, and -1
        /// means not found.
        /// </summary>
        public virtual int GetPlotIndex(IPlot plot)
        {
            int index = -1;
            for (int i = 0; i < plots.Count; i++)
            {
                if (plot == plots[i]) index = i;
            }
            return index;
        }
        public virtual int AddData ( int index, ITupel data)
        {
            // Returns -1 for an index outside the list, otherwise whatever the plot's data store
            // returns; index 0 feeds the marker.
            if (( index < 0 ) || (index >= plots.Count )) return -1;            
            else return plots[index].Data.AddData ( data );
        }       
        /// <summary>
        /// Replaces all plots and scales with one fresh scale per kind and a new hidden marker,
        /// resets the scale counter to zero, and paints.
        /// </summary>
        public virtual void Clear()
        {
            plots.Clear();
            for (int i = 0; i < plots.Count; i++) if (plots[i] != null) plots[i].Dispose();            
            scalest.Clear();
            scalesX.Clear();
            scalesY.Clear();
            Scale.objectcount = 0;

            scalest.Add(new Scale(this, EScaleType.t));
            scalesX.Add(new Scale(this, EScaleType.X));
            scalesY.Add(new Scale(this, EScaleType.Y));

            marker = new Plot(this, Properties.Resources.MarkerPlotName);
            marker.PlotStyle.LineStyle = ELineStyle.NoLine;
            marker.PlotStyle.MarkerType = EMarkerType.Cross;
            marker.PlotStyle.MarkerSize = PlotStyle.DefaultMarkerSize;
            marker.PlotStyle.MarkerColor = Color.Black;
            plots.Add(marker);
            marker.Showplot = false;

            modified = true;           
            FireEvent();
            // Paint is called directly, not through AutoRefresh, so the cleared surface shows at
            // once.
            Paint(this, EventArgs.Empty);
        }
        public virtual IPlot LoadPlot  ( string filename )
        {            
            // =========================================================================
            // read parameter file = PlotPad Plot Parameter  
            // real filename is [filename].ppp
            // =========================================================================
            FileStream file = null;
            BinaryReader reader = null;
            // The plot is built unbound and joins the list only at the end.
            IPlot plot = new Plot (this);
            string enumname = "";
            byte r=0, g=0, b=0, a=0;
            double xval = 0, yval = 0;
            Int64 timeval = 0;            
            DateTime time;                        
            Type type = null ;

            int maxsize = 0;
            try
            {
                file = new FileStream(filename, FileMode.Open);
                reader = new BinaryReader(file);
                
                // Style file layout in read order: name, four color bytes for the line, line style
                // enum name, Int32 line width, four color bytes for the marker, Int32 marker size,
                // marker type enum name.
                plot.Name = reader.ReadString ();
                r = reader.ReadByte ();
                g = reader.ReadByte ();
                b = reader.ReadByte ();
                a = reader.ReadByte ();
                // The four bytes go to Color.FromArgb in the order they were read.
                plot.PlotStyle.LineColor = Color.FromArgb (r,g,b,a);
                enumname = reader.ReadString ();
                type = plot.PlotStyle.LineStyle.GetType();
                // Enum.Parse throws ArgumentException for an unknown name. The catch below reports
                // it, and the method goes on to the data file with whatever fields were read so
                // far.
                plot.PlotStyle.LineStyle = (ELineStyle) Enum.Parse (type, enumname);
                plot.PlotStyle.LineWidth = reader.ReadInt32 ();

                r = reader.ReadByte ();
                g = reader.ReadByte ();
                b = reader.ReadByte ();
                a = reader.ReadByte ();
                plot.PlotStyle.MarkerColor = Color.FromArgb (r,g,b,a);
                plot.PlotStyle.MarkerSize = reader.ReadInt32 ();
                enumname = reader.ReadString();
                type = plot.PlotStyle.MarkerType.GetType();
                plot.PlotStyle.MarkerType = (EMarkerType) Enum.Parse (type, enumname);
            }
            catch (Exception exn)
            {
                string routine = this.ToString() + ".LoadPlot" ;
                ErrorReport.Report ( exn, routine );
            }
            finally
            {
                if (file != null) file.Close();
                if (reader != null) reader.Close();
            }                                    
            // =========================================================================
            // the data from the data file
            // =========================================================================
            try
            {
                // The data file is the style file's name with the data extension, e.g.
                // plots\curve.ppp gives plots\curve.ppd.
                int i;
                // Only the extension is swapped; a missing data file makes the constructor throw
                // FileNotFoundException, and the catch returns null.
                filename = Path.ChangeExtension(filename, Properties.Resources.PlotDataFileExtension); // added data filename for datafile
                
                file = new FileStream(filename, FileMode.Open);
                reader = new BinaryReader(file);
                // Data file layout: an Int32 point count, then per point two doubles for x and y
                // and an Int64 tick count for the time, so a count of 2 is followed by 2 × 24
                // bytes.
                maxsize = reader.ReadInt32();
                for ( i = 0; i < maxsize; i++) // read all points (of course the entire datafile)
                {
                    xval = reader.ReadDouble();
                    yval = reader.ReadDouble();
                    timeval = reader.ReadInt64();
                    time = new DateTime(timeval);
                    // A short file makes ReadDouble or ReadInt64 throw EndOfStreamException, and
                    // the catch returns null without adding the plot.
                    plot.Data.AddData(new Tupel (time, xval, yval));
                }
                // A plot with the marker's name replaces slot 0 instead of being added, and is not
                // subscribed to OnModifyPlot.
                if (plot.Name == Properties.Resources.MarkerPlotName)
                {
                    plots[0] = plot;  // the marker plot can only exist once per plotmanager
                    marker = plots[0];
                }
                else plot = AddPlot(plot);
                Refresh();
                // Reports completion through the parent pad; an exception here also reaches the
                // catch below, which returns null.
                parent.SendUserMessage(Properties.Resources.UserMessageLoadingFinished);
                return plot;
            }
            catch (Exception exn)
            {
                string routine = this.ToString() + ".LoadPlot";
                ErrorReport.Report(exn, routine);
                return null;
            }
            finally
            {
                if (file != null) file.Close();
                if (reader != null) reader.Close();
            }                                                     
        }
        /// <summary>
        /// Serializes the whole manager into the file, creating or overwriting it; errors are
        /// reported, not thrown.
        /// </summary>
        public virtual void SaveToFile  ( string filename) 
        {                    
            string directory = Path.GetDirectoryName(filename);                    
                                
            FileStream file=null;
            BinaryFormatter bf=null;

            try
            {
                // ============= saving the plots and the managers ===================
                file = new FileStream( filename, FileMode.Create);
                bf = new BinaryFormatter();
                // Simple style writes assembly names without version details, so deserialization
                // does not require the exact assembly version.
                bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple ;
                // Plots, scales and everything else reachable through serialized fields go into
                // the stream too; each such type must be serializable or Serialize throws
                // SerializationException.
                bf.Serialize( file, this);
            }
            catch (Exception exn)
            {
                string routine = this.ToString() + ".SaveToFile" ;
                ErrorReport.Report ( exn, routine );
            }
            finally
            {
                if (file != null) file.Close();
            }                    
        }
        /// <summary>
        /// Forces a full redraw. Every plot and the manager are marked modified, so PaintOnce
        /// rebuilds the buffer instead of copying it again.
        /// </summary>
        public virtual void Refresh()
        {            
            for ( int i = 0; i < plots.Count; i++) plots[i].Modified = true;
            modified = true;

            try
            {
                Paint(this, EventArgs.Empty);
            }
            catch (Exception exn)
            {
                string routine = this.ToString() + ".Refresh";
                ErrorReport.Report(exn, routine);
                return;
            }
        }
        public virtual void RemovePlot(IPlot plot)
        {
            if (plot == null) return;
            int i = -1;
            // Compared by reference; the last match wins.
            for (int j = 0; j < plots.Count; j++) if (plots[j] == plot) i = j;

            // Index i > 0 skips both the not-found value -1 and the marker at 0.
            if (i > 0)  
            {
                plots.RemoveAt (i);           
                FireEvent();
            }
        }
        public virtual void RemovePlot(int itemindex)
        {
            // Index 0, the marker, and indices outside the list are ignored.
            if ((itemindex < 1) || ( itemindex >= plots.Count)) return;
            	
            plots.RemoveAt (itemindex);           
            FireEvent();
        }
        public virtual void CopyToClipBoard()
        {            
            try
            {
                // Captures the pad's area from the screen, so anything lying over the pad on
                // screen is captured too, and puts it on the clipboard as a bitmap.
                Bitmap bitmap = new Bitmap(parent.Width, parent.Height);
                Graphics g = System.Drawing.Graphics.FromImage(bitmap);
                Point srcpoint = Parent.PointToScreen( new Point(0,0));                
                Point destpt = new Point(0,0);
                Size siz = new Size(parent.Width, parent.Height);
                g.CopyFromScreen( srcpoint, destpt, siz );                
                g.Dispose();
                // Clipboard access needs an STA thread; on another thread it throws, and the catch
                // reports it.
                System.Windows.Forms.Clipboard.SetData(System.Windows.Forms.DataFormats.Bitmap, bitmap);                                
            }
            catch (Exception exn) 
            {
                string routine = this.ToString() + ".CopyToClipBoard" ;
                ErrorReport.Report ( exn, routine );
            }
        }        
        /// <summary>
        /// Stops the paint loop. While paintingenabled is false, Paint starts nothing and
        /// PaintAgain ends the loop, and Join waits for the latest paint thread to finish its
        /// current pass. AutoRefresh stays off afterwards, while painting is enabled again.
        /// </summary>
        public virtual void Reset()
        {
            autorefresh = false;
            paintingenabled = false;
            if (PaintThread != null)
            {
                try
                {
                    // Join returns only once the paint thread has finished its current pass; a
                    // never-started thread throws ThreadStateException, which is caught below.
                    PaintThread.Join();
                }
                catch (ThreadAbortException )
                { }
                catch (ThreadStateException )
                { }
                catch (Exception exn)
                {
                    string routine = this.ToString() + ".Reset";
                    ErrorReport.Report(exn, routine);
                }
            }
            paintingenabled = true;
        }        
        /// <summary>
        /// Turns a pixel position into data values through the first scales and appends them to the
        /// marker plot at index 0, then shows it; for the Scope type nothing is added, but Paint
        /// still runs.
        /// </summary>
        public virtual void SetMarker( Point loc) 
        {
            double xval = 0;
            double yval = 0;

            try
            { 
                switch (type)
                {
                    case ( EPlotType.YX ) :
                        // With Origin 50 and Scalefactor 2 on a linear X scale, pixel 150 gives
                        // (150 - 50) / 2 = 50.
                        xval = ToValue(scalesX[0], loc.X);
                        yval = ToValue(scalesY[0], loc.Y);
						
                        AddData(0, new Tupel(xval,yval));                        						
                        // The marker is drawn into the buffer here; the Paint call below puts it
                        // on screen.
                        marker.Showplot = true;
                        marker.Paint();
						
                        break;
                    case (EPlotType.Yt ) :
                        yval = ToValue(scalesY[0], loc.Y);
						
                        // The x pixel becomes a tick count the same way, so Origin 0 and
                        // Scalefactor 0.5 at pixel 100 give 200 ticks; a negative count makes
                        // DateTime throw, and the catch reports it.
                        DateTime time = new DateTime ( (long) ((loc.X - scalest[0].Origin) / scalest[0].Scalefactor) );                        
                        AddData(0, new Tupel (time, 0, yval));                        						
                        marker.Showplot = true;
                        marker.Paint();
                        break;
                }
                // The marker plot is not subscribed to OnModifyPlot, so the buffer is shown here.
                Paint(this, EventArgs.Empty);
            }
            catch (Exception exn)
            {
                string routine = this.ToString() + ".SetMarker" ;
                ErrorReport.Report ( exn, routine );
            }
        }
        public virtual void DeleteMarker( Point loc)
        {
            // Removes marker points within 5 pixels on each side of loc, an 11-pixel square; loc
            // (100, 40) gives x pixels 95 to 105 and y pixels 35 to 45.
            int epsilon = 5;
            int xmin = loc.X - epsilon;
            int xmax = loc.X + epsilon;
            int ymax = loc.Y + epsilon;
            int ymin = loc.Y - epsilon;

            double xmin_ = 0;
            double xmax_ = 0;
            double ymax_ =0;
            double ymin_ = 0;
            DateTime t_min, t_max;
            int i;
            ITupel data;
            
            switch (type)
            {
                case (EPlotType.YX ) :                                        
                    xmax_ = ToValue(scalesX[0], xmax);
                    xmin_ = ToValue(scalesX[0], xmin);

                    ymax_ = ToValue(scalesY[0], ymax);
                    ymin_ = ToValue(scalesY[0], ymin);
                    // locate points to be deleted
                    for (i = 0; i < plots[0].Data.TupelList.Count; i++)
                    {
                        data = plots[0].Data.TupelList[i];
                        // A point goes when its x lies between the values of the left and right
                        // pixels and its y lies from ymax_ up to ymin_, the values at the bottom
                        // and top pixels of the window.
                        if ( (data.XValue >= xmin_) && (data.XValue <= xmax_) && ( data.YValue >= ymax_) && (data.YValue <= ymin_))
                        {
                            plots[0].Data.TupelList.RemoveAt(i);
                            // Stepping back revisits the index that the following point moved into
                            // after RemoveAt.
                            i--;
                        }
                    }
                    break;
                case (EPlotType.Yt) :
                    ymax_ = ToValue(scalesY[0], ymax);
                    ymin_ = ToValue(scalesY[0], ymin);

                    t_min = new DateTime ( (long) ((xmin - scalest[0] .Origin)/scalest[0].Scalefactor));
                    t_max = new DateTime ( (long) ((xmax - scalest[0].Origin)/scalest[0].Scalefactor));
                    // locate points to be deleted
                    for (i = 0; i < plots[0].Data.TupelList.Count; i++)
                    {
                        data = plots[0].Data.TupelList[i];
                        if ( (data.Time.Ticks >= t_min.Ticks) && (data.Time.Ticks <= t_max.Ticks) && ( data.YValue >= ymax_) && (data.YValue <= ymin_))
                        {
                            plots[0].Data.TupelList.RemoveAt(i);
                            i--;
                        }
                    }
                    break;
            }
            // Refresh redraws everything, since points were taken out of the list directly; the
            // Scope type removes nothing but still refreshes.
            Refresh();            
        }
        public virtual void ClearMarker()
        {
            // Both the marker field and list slot 0 are emptied and hidden before a full redraw.
            marker.Data.TupelList.Clear();
            marker.Showplot = false;
            plots[0].Data.TupelList.Clear();
            plots[0].Showplot = false;
            Refresh();
        }
        public virtual IScale GetScale ( EScaleType type, int i)
        {
            List<IScale> scales;

            switch ( type)
            {
                case ( EScaleType.X) : scales = scalesX; break;
                case ( EScaleType.Y) : scales = scalesY; break;
                case (EScaleType.t) : scales = scalest; break;
                default: return null;
            }
            
            // Null for an unknown kind or an index outside the list.
            if (( i >= 0 ) && (i < scales.Count) ) return scales[i];           
            else return null;
        }

        /// <summary>
        /// The value at a pixel of a scale, in its log or linear form (see SetMarker).
        /// </summary>
        private static double ToValue(IScale scale, int pixel)
        {
            // Log scales take Origin minus pixel: Origin 200, Scalefactor 50 and pixel 100 give
            // 10^((200 - 100) / 50) = 100. Linear scales use (pixel - Origin) / Scalefactor.
            if (scale.Log) return Math.Pow(10, (scale.Origin - pixel) / scale.Scalefactor);
            return (pixel - scale.Origin) / scale.Scalefactor;
        }
        private void OnModifyPlot  (object sender, EventArgs e)
        {
            // Any change in a subscribed plot marks the manager modified. With AutoRefresh on, it
            // also starts a repaint, which runs once more if a paint is running.
            modified = true;
            // Runs on whichever thread changed the plot; when that is the paint thread itself,
            // Paint records no extra pass.
            if (autorefresh) Paint(this, EventArgs.Empty);
        }
		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
            // Acts only while a pass is drawing. Reset then blocks this timer thread until that
            // pass ends, stops further passes and leaves AutoRefresh off.
            if (ispainting)
            {
                Reset(); // painting terminates if paintingenabled = false;
                // Set once Reset has returned, after the overlong pass has finished.
                timeout = true;
            }
        }		        
    }
}
