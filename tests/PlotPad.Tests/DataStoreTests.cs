/*
 * Exercises the point store behind a plot: the forms of AddData and the extrema they keep, axes
 * fitted from each form, changing, deleting and copying points, the widening of a zero-width
 * range, trimming to the storage size by its timer, and binary serialization. Most tests take the
 * store of a plot added to a Host's pad with painting switched off, so that only the store's own
 * work is checked. Two tests build a bare DataStore without any manager.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using BelneFen;
using Xunit;

namespace PlotPad.Tests
{
    /// <summary>The data store of a plot.</summary>
    public class DataStoreTests
    {
        [Fact]
        public void AddDataFormsKeepThePointsAndTheirExtrema()
        {
            using (Host host = new Host())
            {
                host.Pad.Manager.PaintingEnabled = false;
                IDataStore data = host.Pad.Manager.AddPlot("d").Data;
                data.AddData(new Tupel(3, 4));
                data.AddData(-1, 2);
                // Arrays of equal length give 0; with x lengths of 2 and 1 the call gives -1 and
                // adds nothing, so the count is 4: two single points and two from the first
                // arrays. Extrema trace: x values 3, -1, 5, 6 give -1..6, and y values 4, 2, -7, 8
                // give -7..8.
                Assert.Equal(0, data.AddData(new double[] { 5, 6 }, new double[] { -7, 8 }));
                Assert.Equal(-1, data.AddData(new double[] { 1, 2 }, new double[] { 1 }));
                Assert.Equal(4, data.TupelList.Count);
                Assert.Equal(-1, data.MinimumX);
                Assert.Equal(6, data.MaximumX);
                Assert.Equal(-7, data.MinimumY);
                Assert.Equal(8, data.MaximumY);

                IDataStore times = host.Pad.Manager.AddPlot("t").Data;
                DateTime start = new DateTime(2022, 5, 6);
                // Times are added out of order, so TStart and TStop must be the earliest and
                // latest times, not the first and last points added.
                times.AddData(start.AddSeconds(5), 1);
                times.AddData(start, 2);
                Assert.Equal(start, times.TStart);
                Assert.Equal(start.AddSeconds(5), times.TStop);
            }
        }

        [Theory]
        [InlineData("pair")]
        [InlineData("array")]
        [InlineData("time")]
        public void FittedAxesSpanThePointsOfEachAddDataForm(string form)
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                // The time form needs a Yt chart, whose horizontal axis is the time scale in
                // Scalest rather than ScalesX.
                if (form == "time") manager.Type = EPlotType.Yt;
                IDataStore data = manager.AddPlot("d").Data;
                DateTime start = new DateTime(2022, 5, 6);
                double[] x = { 100, 150, 200 }, y = { 50, 40, 60 };
                if (form == "array") data.AddData(x, y);
                else for (int i = 0; i < 3; i++)
                    if (form == "pair") data.AddData(x[i], y[i]);
                    else data.AddData(start.AddSeconds(i), y[i]);
                manager.Refresh();
                host.Pump(300);
                // The fitted axis spans the data exactly, with no margin: y values 50, 40 and 60
                // give 40..60, and x gives 100..200.
                Assert.Equal(40, manager.ScalesY[0].Min);
                Assert.Equal(60, manager.ScalesY[0].Max);
                if (form == "time")
                    Assert.Equal(start.Ticks, manager.Scalest[0].Minticks);
                else
                {
                    Assert.Equal(100, manager.ScalesX[0].Min);
                    Assert.Equal(200, manager.ScalesX[0].Max);
                }
            }
        }

        [Fact]
        public void AStoreNeverPaintedIsChangedDeletedAndCopiedApart()
        {
            using (Host host = new Host())
            {
                host.Pad.Manager.PaintingEnabled = false;
                IPlot plot = host.Pad.Manager.AddPlot("d");
                IDataStore data = plot.Data;
                data.AddData(1, 1);
                data.AddData(2, 2);
                // With two points, indexes 2 and -1 are both out of range and give -1; index 1
                // gives 0 and moves MaximumX from 2 to 9.
                Assert.Equal(-1, data.ChangeTupel(2, new Tupel(0, 0)));
                Assert.Equal(-1, data.ChangeTupel(-1, DateTime.Now, 0, 0));
                Assert.Equal(0, data.ChangeTupel(1, new Tupel(9, 9)));
                Assert.Equal(9, data.MaximumX);

                // The copy holds its own points, so changing the source's point 1 to y 99 leaves
                // the copy at 9.
                DataStore copy = new DataStore(data);
                data.ChangeTupel(1, DateTime.Now, 9, 99);
                Assert.Equal(9, copy.TupelList[1].YValue);

                int deleted = 0;
                // The delete runs on its own background thread with a 5 s join, so a call that
                // blocked would fail the assert instead of hanging the run; index 2 is out of
                // range and gives -1.
                Thread delete = new Thread(() => deleted = data.DeleteTupel(2)) { IsBackground = true };
                delete.Start();
                Assert.True(delete.Join(5000));
                Assert.Equal(-1, deleted);
                Assert.Equal(0, data.DeleteTupel(0));
                Assert.Single(data.TupelList);
            }
        }

        [Fact]
        public void FindExtremaWidensAnEmptyRange()
        {
            DataStore data = new DataStore();
            DateTime t = new DateTime(2020, 1, 1);
            // Two equal points make a zero-width range in x, y and time. FindExtrema widens it: x
            // 3..3 gets a maximum of 4, y 5..5 gets 6, and the time gets a stop 1 ms after t.
            data.AddData(new Tupel(t, 3, 5));
            data.AddData(new Tupel(t, 3, 5));
            data.FindExtrema();
            Assert.Equal(4, data.MaximumX);
            Assert.Equal(6, data.MaximumY);
            Assert.Equal(t.AddMilliseconds(1), data.TStop);
        }

        [Fact]
        public void StorageIsTrimmedOnlyPastItsHysteresis()
        {
            using (Host host = new Host())
            {
                host.Pad.Manager.PaintingEnabled = false;
                int interval = DataStore.CheckSizeInterval;
                // The interval is static and is changed only around AddPlot, so the 20 ms value is
                // taken up by this store's timer and other tests still get the old one.
                DataStore.CheckSizeInterval = 20;
                IDataStore data = host.Pad.Manager.AddPlot("d").Data;
                DataStore.CheckSizeInterval = interval;
                data.StorageSize = 10;
                // With a storage size of 10, eleven points stay; only the twelfth starts a trim,
                // which drops the oldest points 0 and 1, so MinimumX becomes 2.
                for (int i = 0; i < 11; i++) data.AddData(i, i);
                Thread.Sleep(200);
                Assert.Equal(11, data.TupelList.Count);
                data.AddData(11, 11);
                Thread.Sleep(200);
                Assert.Equal(10, data.TupelList.Count);
                Assert.Equal(2, data.MinimumX);
                // While a plot draws, the timer's ticks leave the list and give their threads back.
                data.DeletingEnabled = false;
                data.AddData(12, 12);
                data.AddData(13, 13);
                int free, left, ports;
                // Free pool threads are counted before and after several ticks; a difference of 2
                // or more would mean the ticks are holding on to threads.
                ThreadPool.GetAvailableThreads(out free, out ports);
                Thread.Sleep(300);
                ThreadPool.GetAvailableThreads(out left, out ports);
                Assert.Equal(12, data.TupelList.Count);
                Assert.True(free - left < 2);
                data.DeletingEnabled = true;
                Thread.Sleep(200);
                Assert.Equal(10, data.TupelList.Count);
                data.StorageSize = 3;
                // A size below the minimum is raised to MinStorageSize rather than refused.
                Assert.Equal(DataStore.MinStorageSize, data.StorageSize);
            }
        }

        [Fact]
        public void SerializationKeepsThePoints()
        {
            DataStore data = new DataStore();
            data.AddData(new Tupel(new DateTime(2021, 2, 3), 1.5, -2.5));
            data.AddData(new Tupel(new DateTime(2021, 2, 4), 3, 4));
            MemoryStream stream = new MemoryStream();
            // The round trip must bring back both the points and the extrema: MaximumY is 4, the
            // larger of -2.5 and 4.
            new BinaryFormatter().Serialize(stream, data);
            stream.Position = 0;
            DataStore copy = (DataStore)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(2, copy.TupelList.Count);
            Assert.Equal(-2.5, copy.TupelList[0].YValue);
            Assert.Equal(new DateTime(2021, 2, 4), copy.TupelList[1].Time);
            Assert.Equal(4, copy.MaximumY);
        }
    }
}
