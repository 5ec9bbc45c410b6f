/*
 * Holds a list of points, each with a time, an X and a Y value, and tracks the smallest and
 * largest X, Y and time, widening these extents as points arrive. Each add, change, delete or
 * clear ends by raising the modify-data event synchronously on the calling thread. A
 * System.Threading.Timer started in each constructor calls CheckSize on a pool thread and trims
 * the oldest points in batches once the list outgrows its storage size; DeletingEnabled lets a
 * reader hold that trimming off. Serialization flattens the points into three parallel lists of X,
 * Y and time ticks, and loading rebuilds them through AddData.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace BelneFen
{
    [Serializable()]
    public class DataStore : IDataStore, IDisposable, ISerializable
    {
        /// <summary>
        /// These statics only seed the per-instance fields when a store is constructed, so changing
        /// them later affects only stores created afterward.
        /// </summary>
        public static int DefaultStorageSize = 10000000;
        /// <summary>
        /// Period of the trimming timer, in milliseconds.
        /// </summary>
        public static int CheckSizeInterval = 1000;
        /// <summary>
        /// Factor by which the list may exceed StorageSize before CheckSize trims it.
        /// </summary>
        public static float StorageHysteresis = 1.1f;
        /// <summary>
        /// Lower bound enforced by the StorageSize setter.
        /// </summary>
        public static int MinStorageSize = 10;

        // serialization information for tupellist
        private const string XList = "XList";
        private const string YList = "YList";
        private const string tList = "tList";

        // flags and event handling objects
        private bool disposed = false;
        /// <summary>
        /// Set true by every AddData overload and the copy constructor; only the default
        /// constructor sets it false, so callers reset it through Modified.
        /// </summary>
        private bool modified = false;
        /// <summary>
        /// Subscribers are not serialized, so a deserialized store starts with none.
        /// </summary>
        [NonSerialized()]
        private ModifyDataEventHandler modifydataevent;
        private int default_storagesize = DefaultStorageSize;
        private int min_storagesize = MinStorageSize;

        // data objects
        private List<double> X = new List<double>();
        /// <summary>
        /// X, Y and t only carry points through serialization; index i in each of the three lists
        /// belongs to the same point.
        /// </summary>
        private List<double> Y = new List<double>();
        private List<long> t = new List<long>();
        /// <summary>
        /// tupellist holds the live points, is rebuilt from the three lists on load, and is the
        /// lock object for adding, deleting, clearing and trimming.
        /// </summary>
        [NonSerialized()]
        private List<ITupel> tupellist;
        private int storagesize;
        /// <summary>
        /// The extents only grow as points arrive, until FindExtrema recomputes them or the list is
        /// back to a single point.
        /// </summary>
        private double minY, maxY, minX, maxX;
        private DateTime tstart, tstop;

        // checking the storage size
        private System.Threading.Timer checkstoragetimer;
        private TimerCallback mycallback;
        private int checkinterval = CheckSizeInterval;
        /// <summary>
        /// Volatile because it is written on the caller's thread and read by the timer thread and
        /// by the spin in DeleteTupel.
        /// </summary>
        private volatile bool deletingenabled = true;
        private float storagehysteresis = StorageHysteresis;

        // event handling for modifying the data
        public event ModifyDataEventHandler myModifyDataEvent
        {
            // Synchronized locks the instance for each accessor, so concurrent subscribe and
            // unsubscribe calls cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                modifydataevent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                modifydataevent -= value;
            }
        }

        #region construction interface

        public DataStore()
        {
            // This is only the initial capacity; the list grows past it as needed.
            tupellist = new List<ITupel>(10000);
            tstart = new DateTime();
            tstop = new DateTime();
            storagesize = DefaultStorageSize;
            // These Scale defaults stand until the first point arrives, when SetMinMax replaces
            // every extent with that point's values.
            minY = Scale.ScaleMin;
            maxY = Scale.ScaleMax;
            minX = Scale.ScaleMin;
            maxX = Scale.ScaleMax;
            modified = false;
            
            // create timer thread. will control length of storage list
            mycallback = new TimerCallback(CheckSize);  
            // A due time of 0 runs the first size check at once, then every checkinterval
            // milliseconds on a thread-pool thread.
            checkstoragetimer = new System.Threading.Timer(mycallback, null, 0, checkinterval);
        }

        public DataStore(IDataStore source)
        {
            tstart = new DateTime(source.TStart.Ticks);
            tstop = new DateTime(source.TStop.Ticks);
            // Copied straight into the field, so the setter's lower bound is not applied here.
            storagesize = source.StorageSize;
            // The list and its points are copied, so the two stores share neither.
            tupellist = source.TupelList.ConvertAll(p => (ITupel)new Tupel(p));
            minY = source.MinimumY;
            maxY = source.MaximumY;
            minX = source.MinimumX;
            maxX = source.MaximumX;

            // create timer thread. will control length of storage list
            mycallback = new TimerCallback(CheckSize);
            checkstoragetimer = new System.Threading.Timer(mycallback, null, 0, checkinterval);
            modified = true;

            FireEvent();
        }

        #endregion

        #region data interfaces

        /// <summary>
        /// add single data point, maximum and minimum values are recalculated
        /// </summary>
        /// <param name="tupel"></param>
        /// <returns></returns>
        public virtual int AddData(ITupel tupel)
        {
            int result = 0;
            try
            {
                // The lock keeps CheckSize on the timer thread from removing points while this one
                // is appended.
                lock (tupellist)
                {
                    
                    // set internal data to new values
                    ITupel e = new Tupel(tupel);
                    tupellist.Add(e);

                    // find new minimum and maximum values
                    SetMinMax(tupel);
                }

                // send message that data was modified
                modified = true;
                // The event is raised outside the lock; the result is 0 when no handler fails and
                // -1 when one throws. An exception from the add itself is reported and leaves the
                // result at 0.
                result = FireEvent();

            }
            catch (Exception e)
            {
                string errormsg = ToString() + ".AddData";
                ErrorReport.Report(e, errormsg);
            }

            return result;
        }

        /// <summary>
        /// add single data point
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public virtual int AddData(double x, double y)
        {
            int result = 0;
            try
            {
                lock(tupellist)
                {
                    ITupel e = new Tupel(x, y);
                    tupellist.Add(e);
                    SetMinMax(e);
                }

                modified = true;
                result = FireEvent();
            }
            catch (Exception e)
            {
                string errormsg = ToString() + ".AddData(double x, double y)";
                ErrorReport.Report(e, errormsg);
            }

            return result;            
        }

        /// <summary>
        /// add array of data points
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public virtual int AddData(double[] x, double[] y)
        {
            int result = 0;
            int i;
            try
            {
                // Arrays of different lengths return -1 before anything is added; a null array
                // throws inside the try and is reported.
                if (x.Length != y.Length) return -1;
                lock (tupellist)
                {
                    for(i=0; i<x.Length; i++)
                    {
                        ITupel e = new Tupel(x[i], y[i]);
                        tupellist.Add(e);
                        SetMinMax(e);
                    }

                    modified = true;
                    // One event covers the whole batch and is raised while the lock is still held,
                    // so CheckSize cannot trim before the handlers have run.
                    result = FireEvent();
                }
            }
            catch (Exception e)
            {
                string errormsg = ToString() + ".AddData(double[],double[])";
                ErrorReport.Report(e, errormsg);
            }
            return result;
        }

        /// <summary>
        /// add data in case that x data is a date and time
        /// </summary>
        /// <param name="t"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public virtual int AddData(DateTime t, double y)
        {
            int result = 0;
            try
            {
                lock (tupellist)
                {
                    // Time-based points are stored with X = 0.0.
                    ITupel e = new Tupel(t, 0.0, y);
                    tupellist.Add(e);
                    SetMinMax(e);
                }

                modified = true;
                result = FireEvent();
            }
            catch (Exception e)
            {
                string errormsg = ToString() + ".AddData(DateTime t, double y)";
                ErrorReport.Report(e, errormsg);
            }

            return result;
        }
        
        public int StorageSize
        {
            get
            { 
                return storagesize;
            }
            set
            {
                // Values below min_storagesize are raised to it: with the default of 10, setting 3
                // stores 10. Lowering the size takes effect on a later timer tick, once the list
                // exceeds the new size times the hysteresis.
                if (value >= min_storagesize)
                    storagesize = value;
                else
                    storagesize = min_storagesize;
            }
        }

        public double MinimumY
        {
            get { return minY; }
        }

        public double MaximumY
        {
            get { return maxY; }
        }

        public double MinimumX
        {
            get { return minX; }
        }

        public double MaximumX
        {
            get { return maxX; }
        }

        public DateTime TStart
        {
            get { return tstart; }
        }

        public DateTime TStop
        {
            get { return tstop; }
        }

        public TimeSpan Span
        {
            get { return (tstop - tstart); }
        }

        public List<ITupel> TupelList
        {
            get { return tupellist; }
            // Replacing the list raises the event but leaves the extents at their old values until
            // FindExtrema runs; the new list also becomes the lock object from then on.
            set
            {
                tupellist = value;
                FireEvent();
            }
        }

        public bool Modified
        {
            get { return modified; }
            set { modified = value; }
        }
        
        #region serialization interface

        public bool DeletingEnabled
        {
            get { return deletingenabled; }
            set { deletingenabled = value; }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The member lists are reused as buffers and refilled from the current points on each
            // call.
            X.Clear();
            Y.Clear();
            t.Clear();

            for (int i = 0; i < tupellist.Count; i++)
            {
                X.Add(tupellist[i].XValue);
                Y.Add(tupellist[i].YValue);
                // Time is saved as ticks so that loading can rebuild it with new DateTime(ticks).
                t.Add(tupellist[i].Time.Ticks);
            }

            info.AddValue(XList, X);
            info.AddValue(YList, Y);
            info.AddValue(tList, t);
        }

        public DataStore(SerializationInfo info, StreamingContext context)
            : this()
        {
            // this() has already created an empty list and started the timer, so the points load
            // while the timer is running.
            X.Clear();
            Y.Clear();
            t.Clear();
            tupellist.Clear();

            X = (List<double>)info.GetValue(XList, typeof(List<double>));
            Y = (List<double>)info.GetValue(YList, typeof(List<double>));
            t = (List<long>)info.GetValue(tList, typeof(List<long>));

            // Without this, loaded points beyond the current size would be trimmed on the next
            // tick: 12,000,000 points against the default 10,000,000 raise the size to 13,200,000.
            if (X.Count > storagesize)
            {
                StorageSize = (int)(X.Count * 1.1f);
            }

            for (int i = 0; i < X.Count; i++)
            {
                // Each point goes through AddData, so the first one resets the extents and the
                // rest widen them.
                AddData(new Tupel(new DateTime(t[i]), X[i], Y[i]));
            }
        }

        #endregion

        #endregion

        #region destructor, dispose interface

        ~DataStore()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The flag makes repeated calls, including the finalizer's, do nothing beyond
            // SuppressFinalize.
            if (!disposed)
            {
                if (tupellist != null)
                    tupellist.Clear();

                if (checkstoragetimer != null)
                    checkstoragetimer.Dispose();

                disposed = true;
            }

            GC.SuppressFinalize(this);
        }
        #endregion

        #region modifying methods

        public int ChangeTupel(int i, ITupel tupel)
        {
            // An out-of-range index returns -1 and changes nothing.
            if (i < 0 || i >= tupellist.Count)
                return -1;

            ITupel t = new Tupel(tupel);
            tupellist[i] = t;
            // SetMinMax can only widen the extents, so replacing a point that held a minimum or
            // maximum keeps the old value until FindExtrema recomputes them.
            SetMinMax(t);

            FireEvent();
            return 0;

        }

        public int ChangeTupel(int i, DateTime t, double x, double y)
        {
            if (i < 0 || i >= tupellist.Count)
                return -1;

            // This overload changes the stored object in place instead of replacing it, so anyone
            // holding that ITupel sees the new values.
            tupellist[i].Time = new DateTime(t.Ticks);
            tupellist[i].XValue = x;
            tupellist[i].YValue = y;
            SetMinMax(new Tupel(t, x, y));

            FireEvent();
            return 0;
        }

        public int DeleteTupel(int i)
        {
            while (!deletingenabled) ;
            // The loop above spins until DeletingEnabled is true, so a delete waits while trimming
            // is held off. The extents are not recomputed after the removal.
            lock (tupellist)
            {
                if (i < 0 || i >= tupellist.Count)
                    return -1;
                tupellist.RemoveAt(i);
            }
            FireEvent();
            return 0;
        }

        public void ClearData()
        {
            // The extents keep their last values; the next added point resets them all through
            // SetMinMax.
            lock (tupellist) tupellist.Clear();
            FireEvent();
        }

        public void FindExtrema()
        {
            // With fewer than two points, the extents are left as they are.
            if (tupellist.Count < 2)
                return;

            minX = tupellist[0].XValue;
            minY = tupellist[0].YValue;
            maxX = tupellist[0].XValue;
            maxY = tupellist[0].YValue;
            tstart = tupellist[0].Time;
            tstop = tupellist[0].Time;

            for (int i = 0; i < tupellist.Count; i++)
            {
                if (tupellist[i].XValue < minX) minX = tupellist[i].XValue;
                if (tupellist[i].YValue  < minY) minY = tupellist[i].YValue;
                if (tupellist[i].XValue > maxX) maxX = tupellist[i].XValue;
                if (tupellist[i].YValue > maxY) maxY = tupellist[i].YValue;

                if (tupellist[i].Time < tstart) tstart = tupellist[i].Time;
                if (tupellist[i].Time > tstop) tstop = tupellist[i].Time;
            }

            // Equal bounds are pulled apart so each range has a nonzero width: if every X is 3.0,
            // maxX becomes 4.0, and a single timestamp gives a span of 1 ms.
            if (minX == maxX) maxX = minX + 1.0;
            if (minY == maxY) maxY = minY + 1.0;
            if (tstart == tstop) tstop = tstart + new System.TimeSpan(0, 0, 0, 0, 1);

        }

        #endregion

        #region private methods

        /// <summary>
        /// Handlers run synchronously on the caller's thread. The result is 0 when there are none
        /// or all succeed, and -1 after an exception from a handler is reported.
        /// </summary>
        private int FireEvent()
        {
            if (modifydataevent != null)
            {
                try
                {
                    // send message that data was modified
                    modifydataevent(this, System.EventArgs.Empty);
                    return 0;
                }
                catch (Exception e)
                {
                    string errormsg = ToString() + ".FireEvent";
                    ErrorReport.Report(e, errormsg);
                    return -1;
                }

            }
            else
                return 0;
        }

        /// <summary>
        /// Called by the timer on a pool thread, concurrently with callers that add points.
        /// </summary>
        private void CheckSize(object state)
        {
            int n;
            try
            {
                // Trimming happens in batches. It starts only once the list exceeds StorageSize
                // times the hysteresis, and then cuts back to StorageSize. For example, with a
                // size of 10000 and a factor of 1.1, nothing is removed until there are 11001
                // points, and then the oldest 1001 go. While a plot draws (DeletingEnabled
                // false), this tick leaves the list and the next one tries again.
                if (tupellist.Count > storagesize * storagehysteresis)
                {
                    if (!deletingenabled) return;
                    lock (tupellist)
                    {
                        // Count is read again under the lock because points may have been added or
                        // removed since the unlocked check.
                        n = tupellist.Count;
                        if (n - storagesize > 0)
                            tupellist.RemoveRange(0, n - storagesize);

                        // Only minX and tstart are taken from the new first point; maxX, both Y
                        // extents and tstop keep their values.
                        minX = tupellist[0].XValue;
                        tstart = tupellist[0].Time;
                    }
                }
            }
            catch (Exception e)
            {
                string errormsg = ToString() + ".CheckSize";
                ErrorReport.Report(e, errormsg);
            }
        }

        private void SetMinMax(ITupel t)
        {
            // A list holding exactly one point, as right after the first add into an empty list,
            // resets every extent from it, dropping the Scale defaults or values left from before
            // a clear. Otherwise the extents only widen: with minY 0 and maxY 5, a point with Y 7
            // sets maxY to 7 and leaves minY at 0.
            if (tupellist.Count == 1)
            {
                minY = tupellist[0].YValue;
                minX = tupellist[0].XValue;
                maxY = tupellist[0].YValue;
                maxX = tupellist[0].XValue;
                tstart = tupellist[0].Time;
                tstop = tupellist[0].Time;
            }
            else
            {
                if (t.XValue < minX) minX = t.XValue;
                if (t.YValue < minY) minY = t.YValue;

                if (t.XValue > maxX) maxX = t.XValue;
                if (t.YValue > maxY) maxY = t.YValue;

                if (t.Time < tstart) tstart = t.Time;
                if (t.Time > tstop) tstop = t.Time;
            }
        }
        #endregion

        
        

    }

    

}
