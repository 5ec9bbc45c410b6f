/*
 * Holds the display settings of one scale: label, grid colour and line style, text colour, grid
 * and scale visibility, and grid spacing as a number or a time span. Each setter changes its field
 * only when the new value differs, then marks the style as modified and raises one style-change
 * event. That lets subscribers redraw on any change without polling. Handlers are not serialized,
 * so a deserialized instance starts with no subscribers.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace BelneFen {
    [Serializable]
    public class ScaleStyle : IScaleStyle, IDisposable {
        #region Private Members
        string label;
        Color gridcolor;
        ELineStyle gridlinestyle;
        bool showgrid;
        bool showscale;
        bool subgrid;
        bool autogrid;
        Color textcolor;
        bool modified;
        bool disposed;
        double griddistance;
        TimeSpan gridspan;
        /// <summary>
        /// The handler is kept out of serialization so that saving a style does not also try to
        /// save the objects listening to it.
        /// </summary>
        [NonSerialized]
        ModifyScaleStyleEventHandler ModifyScaleStyle;
        #endregion

        #region Default Style
        /// <summary>
        /// These defaults are read only when a constructor runs, so changing one affects later
        /// instances, not existing ones.
        /// </summary>
        public static Color DefaultGridColor = Color.Black;
        public static ELineStyle DefaultGridLineStyle = ELineStyle.Dash;
        public static Color DefaultTextColor = Color.Black;
        public static float DefaultGridDistance = 1.0f;
        public static TimeSpan DefaultGridSpan = new TimeSpan(0, 0, 1);
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// A new style starts as modified so that its first use is treated as a change.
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
            modified = true;
            disposed = false;
            griddistance = DefaultGridDistance;
            gridspan = DefaultGridSpan;
        }
        public ScaleStyle(string label)
            : this() {
            this.label = label;
            }
        /// <summary>
        /// Copies every setting from source but not its event subscribers, and starts as modified.
        /// It does not chain to the default constructor, so each field is set here.
        /// </summary>
        public ScaleStyle(IScaleStyle source) {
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
        /// The finalizer and Dispose hold no resources; Dispose sets the flag once and stops the
        /// finalizer from running again.
        /// </summary>
        ~ScaleStyle() {
            Dispose();
        }
        public void Dispose() {
            if (!disposed) {
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region Properties/Events
        /// <summary>
        /// The add and remove accessors are synchronized on the instance, so concurrent subscribe
        /// and unsubscribe calls do not lose handlers. FireEvent reads the delegate without that
        /// lock.
        /// </summary>
        public event ModifyScaleStyleEventHandler myModifyScaleStyleEvent {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ModifyScaleStyle += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ModifyScaleStyle -= value; }
        }
        public string Label {
            get { return label; }
            set {
                if (value != label) {
                    modified = true;
                    label = value;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// Color equality in System.Drawing also compares name and known-colour state, so an equal
        /// ARGB value given as a different kind of Color still counts as a change.
        /// </summary>
        public Color Gridcolor {
            get { return gridcolor; }
            set {
                if (value != gridcolor) {
                    modified = true;
                    gridcolor = value;
                    FireEvent();
                }
            }
        }
        public Color TextColor {
            get { return textcolor; }
            set {
                if (value != textcolor) {
                    modified = true;
                    textcolor = value;
                    FireEvent();
                }
            }
        }
        public ELineStyle Gridlinestyle {
            get { return gridlinestyle; }
            set {
                if (value != gridlinestyle) {
                    modified = true;
                    gridlinestyle = value;
                    FireEvent();
                }
            }
        }
        public bool SubGrid {
            get { return subgrid; }
            set {
                if (value != subgrid) {
                    subgrid = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        public bool AutoGrid {
            get { return autogrid; }
            set {
                if (value != autogrid) {
                    autogrid = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// Turning the grid off also clears SubGrid, with only this one event raised. Turning it
        /// back on does not restore SubGrid.
        /// </summary>
        public bool ShowGrid {
            get { return showgrid; }
            set {
                if (value != showgrid) {
                    modified = true;
                    showgrid = value;
                    if (!showgrid)
                        subgrid = false; // can't have subgrid without grid
                    FireEvent();
                }
            }
        }
        public bool ShowScale {
            get { return showscale; }
            set {
                if (value != showscale) {
                    modified = true;
                    showscale = value;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// Values of zero or below are ignored without error, and the old distance stays. For
        /// example, setting -2 leaves 1.0 in place and raises no event.
        /// </summary>
        public double GridDistance {
            get { return griddistance; }
            set {
                if (value != griddistance) {
                    if (value <= 0)
                        return;
                    griddistance = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// Spans shorter than Scale.MinimumSpan are ignored without error, so the previous span
        /// stays in effect.
        /// </summary>
        public TimeSpan GridSpan {
            get { return gridspan; }
            set {
                if (value != gridspan) {
                    if (value < Scale.MinimumSpan)
                        return;
                    gridspan = value;
                    modified = true;
                    FireEvent();
                }
            }
        }
        /// <summary>
        /// Returns 0 when there are no subscribers or all handlers run, and -1 when a handler
        /// throws. The exception is reported and not rethrown, so a setter's change is kept even if
        /// a listener fails. The setters ignore this return value.
        /// </summary>
        private int FireEvent() {
            if (ModifyScaleStyle != null) {
                try {
                    ScaleEvent evt = new ScaleEvent(EScaleEventType.Style);
                    ModifyScaleStyle(this, evt);
                    return 0;
                }
                catch (Exception e) {
                    string loc = ToString() + ".FireEvent";
                    ErrorReport.Report(e, loc);
                    return -1;
                }
            }
            else
                return 0;
        }
        #endregion
    }
}
