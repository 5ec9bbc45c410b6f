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
                Assert.Equal(0, data.AddData(new double[] { 5, 6 }, new double[] { -7, 8 }));
                Assert.Equal(-1, data.AddData(new double[] { 1, 2 }, new double[] { 1 }));
                Assert.Equal(4, data.TupelList.Count);
                Assert.Equal(-1, data.MinimumX);
                Assert.Equal(6, data.MaximumX);
                Assert.Equal(-7, data.MinimumY);
                Assert.Equal(8, data.MaximumY);

                IDataStore times = host.Pad.Manager.AddPlot("t").Data;
                DateTime start = new DateTime(2022, 5, 6);
                times.AddData(start.AddSeconds(5), 1);
                times.AddData(start, 2);
                Assert.Equal(start, times.TStart);
                Assert.Equal(start.AddSeconds(5), times.TStop);
            }
        }

        [Fact]
        public void ChangeAndDeleteRefuseAnIndexOutsideTheList()
        {
            DataStore data = new DataStore();
            data.DeletingEnabled = true;
            data.AddData(1, 1);
            data.AddData(2, 2);
            Assert.Equal(-1, data.ChangeTupel(2, new Tupel(0, 0)));
            Assert.Equal(-1, data.ChangeTupel(-1, DateTime.Now, 0, 0));
            Assert.Equal(-1, data.DeleteTupel(2));
            Assert.Equal(0, data.ChangeTupel(1, new Tupel(9, 9)));
            Assert.Equal(9, data.MaximumX);
            Assert.Equal(0, data.DeleteTupel(0));
            Assert.Single(data.TupelList);
        }

        [Fact]
        public void FindExtremaWidensAnEmptyRange()
        {
            DataStore data = new DataStore();
            DateTime t = new DateTime(2020, 1, 1);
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
            int interval = DataStore.CheckSizeInterval;
            DataStore.CheckSizeInterval = 20;
            DataStore data = new DataStore();
            DataStore.CheckSizeInterval = interval;
            data.DeletingEnabled = true;
            data.StorageSize = 10;
            for (int i = 0; i < 11; i++) data.AddData(i, i);
            Thread.Sleep(200);
            Assert.Equal(11, data.TupelList.Count);
            data.AddData(11, 11);
            Thread.Sleep(200);
            Assert.Equal(10, data.TupelList.Count);
            Assert.Equal(2, data.MinimumX);
            data.StorageSize = 3;
            Assert.Equal(DataStore.MinStorageSize, data.StorageSize);
            data.Dispose();
        }

        [Fact]
        public void SerializationKeepsThePoints()
        {
            DataStore data = new DataStore();
            data.AddData(new Tupel(new DateTime(2021, 2, 3), 1.5, -2.5));
            data.AddData(new Tupel(new DateTime(2021, 2, 4), 3, 4));
            MemoryStream stream = new MemoryStream();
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
