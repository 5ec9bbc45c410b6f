using System;

namespace BelneFen
{
    //*************************
    /// <summary>
    /// One point of a data store: XValue and YValue for YX plots, Time and YValue for Yt plots.
    /// </summary>
    //*************************
    [Serializable()]
    public class Tupel : ITupel
    {
        #region Fields
        private double xvalue = 0;
        private double yvalue = 0;
        private DateTime time = new DateTime();
        #endregion

        #region Constructors
        /// <summary>
        /// Copies all three values of source.
        /// </summary>
        public Tupel(ITupel source)
            : this(source.Time, source.XValue, source.YValue)
        {
        }
        public Tupel(double x, double y)
            : this(new DateTime(), x, y)
        {
        }
        public Tupel(DateTime t, double x, double y)
        {
            time = t;
            xvalue = x;
            yvalue = y;
        }
        #endregion

        #region Properties
        public double XValue
        {
            get { return xvalue; }
            set { xvalue = value; }
        }
        public double YValue
        {
            get { return yvalue; }
            set { yvalue = value; }
        }
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }
        #endregion

        /// <summary>
        /// A tupel holds no unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
