using System;
using System.Drawing;

namespace BelneFen {
  /// <summary>
  ///   Defines how to draw and measure a scale.
  /// </summary>
  [Serializable()]
  public class ScaleStyle : IScaleStyle, IDisposable {
    private string label;
    private Color gridcolor;
    private ELineStyle gridlinestyle;
    private bool showgrid;
    private bool showscale;
    private bool subgrid;
    private bool autogrid;
    private Color textcolor;
    private bool modified;
    private bool disposed;

    private double griddistance;
    private TimeSpan gridspan;
    /// <summary>
    /// Handlers are not serialized, so a deserialized style notifies nobody until listeners
    /// subscribe again.
    /// </summary>
    [NonSerialized()]
    private ModifyScaleStyleEventHandler modifyEvent;

    /// <summary>
    ///   Default color of the grid lines.
    /// </summary>
    public static Color DefaultGridColor = Color.Black;
    /// <summary>
    ///   Default grid line style.
    /// </summary>
    public static ELineStyle DefaultGridLineStyle = ELineStyle.Dash;
    /// <summary>
    ///   Default color for text.
    /// </summary>
    public static Color DefaultTextColor = Color.Black;
    /// <summary>
    ///   Default distance between grid lines.
    /// </summary>
    public static float DefaultGridDistance = 1.0f;
    /// <summary>
    ///   Default distance between grid lines.
    /// </summary>
    public static TimeSpan DefaultGridSpan = new TimeSpan(0, 0, 1);
    /// <summary>
    ///   Constructor with default values.
    /// </summary>
    public ScaleStyle() {
      label = "";
      gridcolor = DefaultGridColor;
      gridlinestyle = DefaultGridLineStyle;
      showgrid = true;
      showscale = true;
      subgrid = true;
      autogrid = true;
      textcolor = DefaultTextColor;
      // A new style starts out marked as modified.
      modified = true;
      disposed = false;
      // The float default widens to double, giving 1.0.
      griddistance = DefaultGridDistance;
      gridspan = DefaultGridSpan;
    }
    /// <summary>
    ///   Constructor with label.
    /// </summary>
    public ScaleStyle(string label)
      : this() {
      this.label = label;
    }
    /// <summary>
    ///   Copy Constructor.
    /// </summary>
    public ScaleStyle(IScaleStyle source) {
      // Listeners of the source are not copied. A null source throws NullReferenceException.
      label = source.Label;
      gridcolor = source.Gridcolor;
      gridlinestyle = source.Gridlinestyle;
      showgrid = source.ShowGrid;
      showscale = source.ShowScale;
      subgrid = source.SubGrid;
      autogrid = source.AutoGrid;
      textcolor = source.TextColor;

      griddistance = source.GridDistance;
      gridspan = source.GridSpan;

      modified = true;
      disposed = false;
    }

    /// <summary>
    ///   Add or remove an event that is fired when the style changes.
    /// </summary>
    /// <value> My modify scale style event. </value>
    public event ModifyScaleStyleEventHandler myModifyScaleStyleEvent {
      // Synchronized locks this instance, so concurrent add and remove calls on one style do not
      // lose handlers.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add {
        modifyEvent += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove {
        modifyEvent -= value;
      }
    }
    /// <summary>
    ///   Gets or sets the Label that is displayed.
    ///   Fires modify event, if changed.
    /// </summary>
    public string Label {
      get {
        return label;
      }
      set {
        // Setting an equal value fires no event. Strings are compared by value, so an equal label
        // with a different reference is ignored.
        if(value != label) {
          modified = true;
          label = value;
          // The field is assigned before the event, so handlers reading the property see the new
          // value.
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets the color for grid.
    /// </summary>
    public Color Gridcolor {
      get {
      	return gridcolor;
      }
      set {
        if(value != gridcolor) {
          modified = true;
          gridcolor = value;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets the default color for text.
    /// </summary>
    public Color TextColor {
      get {
      	return textcolor;
      }
      set {
        if(value != textcolor) {
          modified = true;
          textcolor = value;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets the line style for grid.
    /// </summary>
    public ELineStyle Gridlinestyle {
      get {
      	return gridlinestyle;
      }
      set {
        if(value != gridlinestyle) {
          modified = true;
          gridlinestyle = value;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets a value indicating whether [grid].
    /// </summary>
    public bool SubGrid {
      get {
        return subgrid;
      }
      set {
        if(value != subgrid) {
          subgrid = value;
          modified = true;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets the auto grid.
    /// </summary>
    /// <value> The auto grid. </value>
    public bool AutoGrid {
      get {
        return autogrid;
      }
      set {
        if(value != autogrid) {
          autogrid = value;
          modified = true;
          FireEvent();
        }
      }
    }

    /// <summary>
    ///   Gets or sets a value indicating whether [grid].
    /// </summary>
    public bool ShowGrid {
      get {
        return showgrid;
      }
      set {
        if(value != showgrid) {
          modified = true;
          showgrid = value;
          // Hiding the grid also clears the subgrid, and only one event fires for both. Showing
          // the grid again does not restore the subgrid.
          if(!showgrid)
						subgrid = false;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets a value indicating whether [scale].
    /// </summary>
    public bool ShowScale {
      get {
        return showscale;
      }
      set {
        if(value != showscale) {
          modified = true;
          showscale = value;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets the distance between grid lines.
    /// </summary>
    public double GridDistance {
      get {
      	return griddistance;
      }
      set {
        if(value != griddistance) {
          // A zero or negative distance is ignored without error or event, so the old spacing
          // stays.
          if(value <= 0)
            return;
          griddistance = value;
          modified = true;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Gets or sets the distance between grid lines.
    /// </summary>
    public TimeSpan GridSpan {
      get {
      	return gridspan;
      }
      set {
        if(value != gridspan) {
          // A span shorter than Scale.MinimumSpan is ignored without error or event, so the old
          // span stays.
          if(value < Scale.MinimumSpan)
            return;
          gridspan = value;
          modified = true;
          FireEvent();
        }
      }
    }
    /// <summary>
    ///   Fire the ModifyScaleStyleEvent.
    /// </summary>
    /// <returns>  The result of the operation. </returns>
    private int FireEvent() {
      ScaleEvent e;
      // A handler exception is reported and turned into -1, which the setters ignore. The new
      // value is already stored, so the change stays even if a handler throws.
      if(modifyEvent != null)
        try {
          e = new ScaleEvent(EScaleEventType.Style);
          modifyEvent(this, e);
          return 0;
        } catch(Exception exception) {
          ErrorReport.Report(exception, ToString() + ".FireEvent");
          return -1;
        }
      return 0;
    }

    /// <summary>
    ///   Free memory for Garbage Collection.
    /// </summary>
    ~ScaleStyle() {
      // The disposed flag makes repeated calls do nothing. An explicit Dispose suppresses this
      // finalizer.
      Dispose();
    }
    /// <summary>
    ///   Free memory for Garbage Collection.
    /// </summary>
    public void Dispose() {
      if(disposed == true)
        return;
      disposed = true;
      GC.SuppressFinalize(this);
    }
  }
}
