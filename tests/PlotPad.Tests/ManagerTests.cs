/*
 * Drives the plot manager of a pad shown in a form through its jobs: markers, saving and loading
 * one plot or the whole chart, copying to another surface and to the clipboard, adding and
 * removing plots and scales, fitting and limiting axes, formatting axis text, and deciding when a
 * paint runs or is cut short. Most tests paint on screen, let the Host pump messages for a while,
 * and then count pixels of one colour, either over the whole pad or inside a rectangle. SlowStore
 * and SlowTupel make a paint take long enough that the test can act while it is still running,
 * which the race tests depend on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using BelneFen;
using Xunit;

namespace PlotPad.Tests
{
    /// <summary>The manager's jobs, reached through PlotPad.Manager on a pad in a form.</summary>
    public class ManagerTests
    {
        private static string TempFile(string extension)
        {
            // A new folder whose name holds a '.', which the data file's name must keep.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".d")).FullName;
            return Path.Combine(folder, "curve" + extension);
        }

        [Theory]
        [InlineData(EPlotType.YX)]
        [InlineData(EPlotType.Yt)]
        public void MarkersShowWhereSetAndAreDeletedNearAClickAndCleared(EPlotType type)
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                manager.Type = type;
                manager.AutoRefresh = true;
                IPlot plot = PlotPadTests.AddSine(manager, Color.Red);
                for (int i = 0; i <= 100; i++) plot.Data.AddData(DateTime.Now.AddSeconds(i), i);
                manager.Refresh();
                host.Pump(500);
                // Plot 0 is the manager's marker plot, which holds the markers as its points.
                IPlot marker = manager.Plots[0];
                marker.PlotStyle.MarkerColor = Color.Magenta;
                marker.PlotStyle.MarkerSize = 12;

                Point near = new Point(250, 150), far = new Point(350, 100);
                manager.SetMarker(near);
                manager.SetMarker(far);
                host.Pump(500);
                Assert.True(marker.Showplot);
                // A 12-pixel marker fits inside the 14×14 box centred on each clicked point.
                Assert.True(host.Count(Color.Magenta, new Rectangle(near.X - 7, near.Y - 7, 14, 14)) > 10);
                Assert.True(host.Count(Color.Magenta, new Rectangle(far.X - 7, far.Y - 7, 14, 14)) > 10);

                // A click 4 pixels right of and 4 pixels above the near marker removes that marker
                // only, leaving one point.
                manager.DeleteMarker(new Point(near.X + 4, near.Y - 4));
                Assert.Equal(1, marker.Data.TupelList.Count);

                manager.ClearMarker();
                host.Pump(500);
                Assert.Empty(marker.Data.TupelList);
                // Clearing empties the marker plot and also hides it, so no magenta is left
                // anywhere on the pad.
                Assert.False(marker.Showplot);
                Assert.Equal(0, host.Count(Color.Magenta));
            }
        }

        [Fact]
        public void APlotSavedToFileIsLoadedBackWithItsStyleAndPoints()
        {
            string file = TempFile(".ppp");
            using (Host host = new Host().Show())
            {
                IPlot plot = host.Pad.Manager.AddPlot("curve");
                plot.PlotStyle.LineColor = Color.FromArgb(200, 10, 20, 30);
                plot.PlotStyle.LineStyle = ELineStyle.Dash;
                plot.PlotStyle.LineWidth = 2;
                plot.PlotStyle.MarkerColor = Color.Teal;
                plot.PlotStyle.MarkerSize = 7;
                plot.PlotStyle.MarkerType = EMarkerType.Circle;
                DateTime t = new DateTime(2020, 1, 2);
                plot.Data.AddData(new Tupel(t, 1.5, -2));
                plot.Data.AddData(new Tupel(t.AddHours(1), 3, 4.25));
                // Besides the .ppp file, the save writes a companion .ppd file with the same name.
                plot.SaveToFile(file);

                // Points added during a save wait for it, so the count matches the points written.
                string busy = TempFile(".ppp");
                Thread adder = new Thread(() => { for (int i = 0; i < 100000; i++) plot.Data.AddData(i, i); });
                adder.Start();
                while (adder.IsAlive)
                {
                    plot.SaveToFile(busy);
                    using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.ChangeExtension(busy, ".ppd"))))
                        Assert.Equal(4 + 24L * reader.ReadInt32(), reader.BaseStream.Length);
                }
            }
            Assert.True(File.Exists(Path.ChangeExtension(file, ".ppd")));
            using (Host host = new Host().Show())
            {
                host.Pad.Manager.LoadPlot(file);
                host.Pump(300);
                IPlot plot = host.Pad.Manager.GetPlot("curve");
                // Colours are compared through ToArgb, because Color equality also compares
                // whether a colour is named; Teal read back as plain ARGB would not equal
                // Color.Teal.
                Assert.Equal(Color.FromArgb(200, 10, 20, 30).ToArgb(), plot.PlotStyle.LineColor.ToArgb());
                Assert.Equal(ELineStyle.Dash, plot.PlotStyle.LineStyle);
                Assert.Equal(2, plot.PlotStyle.LineWidth);
                Assert.Equal(Color.Teal.ToArgb(), plot.PlotStyle.MarkerColor.ToArgb());
                Assert.Equal(7, plot.PlotStyle.MarkerSize);
                Assert.Equal(EMarkerType.Circle, plot.PlotStyle.MarkerType);
                Assert.Equal(2, plot.Data.TupelList.Count);
                Assert.Equal(4.25, plot.Data.TupelList[1].YValue);
                Assert.Equal(new DateTime(2020, 1, 2, 1, 0, 0), plot.Data.TupelList[1].Time);
                Assert.Equal("Plot loaded.", host.Message().Text);

                // TempFile always makes a new folder, so this path never exists.
                Assert.Throws<FileNotFoundException>(() => host.Pad.Manager.LoadPlot(TempFile(".ppp")));
            }
        }

        [Fact]
        public void AMarkerOnLogAxesIsDeletedAtItsPoint()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                IPlot plot = manager.AddPlot("p");
                // Points from 1 to 100 with y = x², all positive, so both axes can go logarithmic.
                for (int i = 1; i <= 100; i++) plot.Data.AddData(i, i * i);
                manager.ScalesX[0].Log = true;
                manager.ScalesY[0].Log = true;
                manager.Refresh();
                host.Pump(300);
                manager.SetMarker(new Point(250, 150));
                Assert.Single(manager.Plots[0].Data.TupelList);
                // Deleting at the same pixel must find the marker again, so on log axes the
                // mapping from pixel to value and back has to return to that pixel.
                manager.DeleteMarker(new Point(250, 150));
                Assert.Empty(manager.Plots[0].Data.TupelList);
            }
        }

        [Fact]
        public void TheWholeChartIsSavedWithBinaryFormatter()
        {
            string file = TempFile(".ppm");
            using (Host host = new Host().Show())
            {
                PlotPadTests.AddSine(host.Pad.Manager, Color.Red);
                host.Pad.Manager.AddScale(EScaleType.Y, host.Pad.Manager.GetPlot("sine"));
                host.Pump(300);
                host.Pad.Manager.SaveToFile(file);
            }
            using (FileStream stream = File.OpenRead(file))
            {
                // The file is a BinaryFormatter graph of the PlotManager itself: plot 0 is the
                // marker plot and plot 1 is the sine with 101 points, of which point 50 holds
                // 10·sin(5).
                PlotManager copy = (PlotManager)new BinaryFormatter().Deserialize(stream);
                Assert.Equal(2, copy.Plots.Count);
                Assert.Equal(101, copy.Plots[1].Data.TupelList.Count);
                Assert.Equal(10 * Math.Sin(5), copy.Plots[1].Data.TupelList[50].YValue, 10);
                Assert.Equal(2, copy.ScalesY.Count);
                // BinaryFormatter keeps object identity within one graph, so the plot still points
                // at the same Scale object that the manager lists second.
                Assert.Same(copy.ScalesY[1], copy.Plots[1].ScaleY);
            }
        }

        [Fact]
        public void ACopyDrawsTheSamePlotsOnAnotherSurfaceAndLeavesItsSourceAlone()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                PlotPadTests.AddSine(manager, Color.Red);
                manager.Plots[0].PlotStyle.MarkerColor = Color.Magenta;
                manager.Plots[0].PlotStyle.MarkerSize = 12;
                host.Pump(300);
                manager.SetMarker(new Point(250, 150));
                Bitmap bitmap = new Bitmap(300, 200);
                // The copy draws the source's plots on the 300×200 bitmap; the loop waits until it
                // has stopped painting and has nothing left to draw.
                PlotManager copy = new PlotManager(Graphics.FromImage(bitmap), new Rectangle(0, 0, 300, 200), manager);
                copy.Refresh();
                while (copy.IsPainting || copy.Modified) Thread.Sleep(20);
                int red = 0;
                for (int x = 0; x < 300; x++)
                    for (int y = 0; y < 200; y++)
                        if (bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) red++;
                Assert.True(red > 100);

                manager.Refresh();
                host.Pump(500);
                // The source still paints at its own size, with red right of x = 320, past the
                // copy's width, and it still shows its marker in the 14×14 box around (250, 150).
                Assert.True(host.Count(Color.Red, new Rectangle(320, 0, 180, 400)) > 20);
                Assert.True(host.Count(Color.Magenta, new Rectangle(243, 143, 14, 14)) > 10);
            }
        }

        [Fact]
        public void APlotCopiedFromItsBufferKeepsOffTheAxesNumbers()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                PlotPadTests.AddSine(manager, Color.Red);
                // Fitting is switched off on both axes so that the manual limits hold; with X at
                // 2..6 and Y at -5..5 the sine crosses the plot area.
                manager.ScalesX[0].Fit = false;
                manager.ScalesX[0].Max = 6;
                manager.ScalesX[0].Min = 2;
                manager.ScalesY[0].Fit = false;
                manager.ScalesY[0].Min = -5;
                manager.ScalesY[0].Max = 5;
                manager.Refresh();
                host.Pump(500);
                // These bands along the bottom and the left edge hold the axis numbers; the curve
                // must never be drawn over them.
                Rectangle numbersX = new Rectangle(0, host.Pad.Height - (int)manager.TotalTextHeightXAxis, host.Pad.Width, (int)manager.TotalTextHeightXAxis);
                Rectangle numbersY = new Rectangle(0, 0, (int)manager.TotalTextWidthYAxis, host.Pad.Height);
                Assert.True(host.Count(Color.Red) > 200);
                Assert.Equal(0, host.Count(Color.Red, numbersX) + host.Count(Color.Red, numbersY));

                manager.Backcolor = Color.LightYellow;
                // Paint is called directly as an event handler with the test as sender; the new
                // back colour must show while the curve still keeps off the number bands.
                manager.Paint(this, EventArgs.Empty);
                host.Pump(500);
                Assert.True(host.Count(Color.LightYellow) > 1000);
                Assert.Equal(0, host.Count(Color.Red, numbersX) + host.Count(Color.Red, numbersY));
            }
        }

        [Fact]
        public void CopyToClipBoardLeavesABitmapOfThePad()
        {
            using (Host host = new Host().Show())
            {
                PlotPadTests.AddSine(host.Pad.Manager, Color.Red);
                host.Pump(300);
                // Putting text on the clipboard first means that ContainsImage can only be true if
                // CopyToClipBoard replaced it with an image.
                Clipboard.SetText("text");
                host.Pad.Manager.CopyToClipBoard();
                // Mono's clipboard lists the image but does not hand it back in the same process.
                Assert.True(Clipboard.ContainsImage());
            }
        }

        [Fact]
        public void PlotsAndScalesAreAddedFoundAndRemoved()
        {
            using (Host host = new Host())
            {
                PlotManager manager = (PlotManager)host.Pad.Manager;
                manager.PaintingEnabled = false;
                IPlot a = manager.AddPlot("a");
                // A duplicate name is refused with null, and AddPlot() with no name makes one
                // starting with "Plot-#".
                Assert.Null(manager.AddPlot("a"));
                IPlot named = manager.AddPlot();
                Assert.StartsWith("Plot-#", named.Name);
                IPlot other = new Plot(manager, "b");
                // Adding a plot stores a different object with the same name, so `other` itself is
                // never in the list and its index is -1.
                Assert.Same(manager.AddPlot(other), manager.GetPlot("b"));
                Assert.NotSame(other, manager.GetPlot("b"));
                IPlot stored = new Plot(manager, new DataStore(), "c");
                stored.Modified = false;
                stored.Data.AddData(1, 1);
                // A change to the store marks its plot as modified; plot c is never added to the
                // manager.
                Assert.True(stored.Modified);
                manager.AddPlot(new DataStore());
                // The five plots are the marker plot, a, the unnamed one, the stored copy of b and
                // the plot made from the bare store, so a sits at index 1.
                Assert.Equal(5, manager.Plots.Count);
                Assert.Same(a, manager.GetPlot("a"));
                Assert.Equal(1, manager.GetPlotIndex(a));
                Assert.Equal(-1, manager.GetPlotIndex(other));

                manager.RemovePlot(manager.Plots[0]);
                manager.RemovePlot(0);
                // Neither call removes index 0, the marker plot, so the count stays at 5.
                Assert.Equal(5, manager.Plots.Count);
                manager.RemovePlot(a);
                Assert.Null(manager.GetPlot("a"));

                manager.AddScale(EScaleType.Y, named);
                manager.AddScale(EScaleType.t, named);
                // A scale added for a plot is appended to its list and assigned to that plot.
                Assert.Same(manager.ScalesY[1], named.ScaleY);
                Assert.Same(manager.Scalest[1], named.Scale_t);
                manager.RemoveScale(EScaleType.Y, 0);
                manager.RemoveScale(EScaleType.Y, 1);
                Assert.Single(manager.ScalesY);
                // After both removals one Y scale is left, and the plot now uses it.
                Assert.Same(manager.ScalesY[0], named.ScaleY);
                Assert.Same(manager.GetScale(EScaleType.t, 1), named.Scale_t);
                // An index past the end of the list gives null rather than throwing.
                Assert.Null(manager.GetScale(EScaleType.t, 2));

                manager.Clear();
                // Clear leaves only the hidden marker plot and one scale of each kind.
                Assert.Single(manager.Plots);
                Assert.Equal("Marker", manager.Plots[0].Name);
                Assert.False(manager.Plots[0].Showplot);
                Assert.Single(manager.ScalesX);
                Assert.Single(manager.ScalesY);
                Assert.Single(manager.Scalest);
            }
        }

        [Fact]
        public void ScalesFitTheShownDataOrKeepManualLimits()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                IPlot plot = manager.AddPlot("p");
                plot.Data.AddData(new double[] { -2, 5, 8 }, new double[] { -3, 5, 1 });
                IPlot hidden = manager.AddPlot("hidden");
                hidden.Data.AddData(100, 100);
                hidden.Showplot = false;
                manager.Refresh();
                host.Pump(300);
                IScale x = manager.ScalesX[0];
                // The hidden plot's point at (100, 100) is left out of the fit, so X spans the
                // shown data only, -2..8.
                Assert.Equal(-2, x.Min);
                Assert.Equal(8, x.Max);
                Assert.Equal(-3, manager.ScalesY[0].Min);

                x.Fit = false;
                x.Min = 0;
                x.Max = 20;
                manager.Refresh();
                host.Pump(300);
                Assert.Equal(0, x.Min);
                Assert.Equal(20, x.Max);
                // A minimum not below the maximum is refused; valid limits after it are taken.
                x.Min = 30;
                // A maximum of -5 is refused too, since it is below the current minimum of 0.
                x.Max = -5;
                Assert.Equal(0, x.Min);
                Assert.Equal(20, x.Max);
                x.Min = 1;
                x.Max = 9;
                Assert.Equal(1, x.Min);
                Assert.Equal(9, x.Max);

                IScale y = manager.ScalesY[0];
                y.Log = true;
                manager.Refresh();
                host.Pump(300);
                // The Y data holds -3, so the paint turns the log scale off again; once every y is
                // positive, here 1 and 1000, log stays on.
                Assert.False(y.Log);
                plot.Data.ClearData();
                plot.Data.AddData(1, 1);
                plot.Data.AddData(2, 1000);
                plot.Data.FindExtrema();
                y.Log = true;
                manager.Refresh();
                host.Pump(300);
                Assert.True(y.Log);
                Assert.Equal(1000, y.Max);
            }
        }

        /// <summary>
        /// A store that answers slowly when a paint asks for its MinimumX the SlowAsk-th time. A
        /// paint fits the X axis twice, and each fit asks twice.
        /// </summary>
        private class SlowStore : DataStore, IDataStore
        {
            public readonly ManualResetEvent Asked = new ManualResetEvent(false);
            public int SlowAsk = 1;
            public int Asks;

            public new double MinimumX
            {
                get
                {
                    if (++Asks == SlowAsk) { Asked.Set(); Thread.Sleep(300); }
                    return base.MinimumX;
                }
            }
        }

        [Fact]
        public void LimitsSetWhileAPaintFitsTheAxisAreKept()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                manager.AutoRefresh = true;
                SlowStore data = new SlowStore();
                data.AddData(new double[] { 0, 5, 10 }, new double[] { 1, 2, 3 });
                ((PlotManager)manager).AddPlot((IDataStore)data);
                manager.Refresh();
                // The paint is now asleep inside its first fit of X, so the limits below are set
                // while it is still running.
                Assert.True(data.Asked.WaitOne(5000));
                IScale x = manager.ScalesX[0];
                x.Fit = false;
                x.Min = 2;
                x.Max = 6;
                host.Pump(1000);
                // The fit would have given 0..10; the manual limits set during the paint must win.
                Assert.Equal(2, x.Min);
                Assert.Equal(6, x.Max);
            }
        }

        [Fact]
        public void DataAddedWhileAPaintFitsTheAxesIsFittedAndDrawnByTheNextPaint()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                manager.AutoRefresh = false;
                // Slow in the second fit of X, after the paint has fitted Y for the last time.
                SlowStore data = new SlowStore { SlowAsk = 3 };
                data.AddData(new double[] { 0, 5, 10 }, new double[] { 1, 2, 3 });
                IPlot plot = ((PlotManager)manager).AddPlot((IDataStore)data);
                plot.PlotStyle.LineColor = Color.Red;
                plot.PlotStyle.LineWidth = 3;
                manager.Refresh();
                Assert.True(data.Asked.WaitOne(5000));
                data.AddData(10, -30);
                manager.Refresh();
                host.Pump(500);
                // The second Refresh must fit and draw the point (10, -30) that was added during
                // the first paint.
                Assert.Equal(-30, manager.ScalesY[0].Min);
                // On -30..3 the first points lie near the top, so no curve is left low on the left.
                Assert.True(host.Count(Color.Red) > 100);
                Assert.Equal(0, host.Count(Color.Red, new Rectangle(0, 200, 250, 200)));
            }
        }

        [Fact]
        public void LogSetWhileAPaintRunsWaitsForItsEnd()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                manager.AutoRefresh = false;
                SlowStore data = new SlowStore();
                data.AddData(new double[] { 0, 5, 10 }, new double[] { -3, 2, 3 });
                ((PlotManager)manager).AddPlot((IDataStore)data);
                // AutoRefresh is off, so only this Refresh starts a paint.
                manager.Refresh();
                Assert.True(data.Asked.WaitOne(5000));
                manager.ScalesY[0].Log = true;
                // The paint went on past its first fit of X, on to its drawing.
                Assert.True(data.Asks > 2);
            }
        }

        private static string Text(IScale scale, string method, object value)
        {
            // Calls a non-public instance method of Scale by name, with one argument, and returns
            // its text.
            return (string)typeof(Scale).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scale, new object[] { value });
        }

        [Fact]
        public void ScaleNumbersAndTimesAreFormatted()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                PlotPadTests.AddSine(manager, Color.Red);
                host.Pump(300);
                IScale y = manager.ScalesY[0];
                // The 1L argument gives 5 with the default format and 5.0E+00 with the scientific
                // one.
                Assert.Equal("5", Text(y, "GetScaleText", 1L));
                y.NumberFormat = ENumberFormat.Scientific;
                Assert.Equal("5.0E+00", Text(y, "GetScaleText", 1L));
                // A Scale built from the manager and y uses the scientific format but gives 0 for
                // the same argument.
                Assert.Equal("0.0E+00", Text(new Scale(manager, y), "GetScaleText", 1L));

                IScale t = manager.Scalest[0];
                DateTime time = new DateTime(2021, 3, 4, 5, 6, 7, 89);
                // The time is 05:06:07.089 on 4 March 2021: the default format shows the clock
                // time, Date shows day.month.year, Secs_And_Millsecs shows seconds and
                // milliseconds, and Extended puts the date and the time on two lines.
                Assert.Equal("05:06:07", Text(t, "GetScaleText_t", time));
                t.TimeFormat = ETimeFormat.Date;
                Assert.Equal("04.03.2021", Text(t, "GetScaleText_t", time));
                t.TimeFormat = ETimeFormat.Secs_And_Millsecs;
                Assert.Equal("07.089", Text(t, "GetScaleText_t", time));
                t.TimeFormat = ETimeFormat.Extended;
                Assert.Equal("04.03.2021\n05:06:07", Text(t, "GetScaleText_t", time));
            }
        }

        [Fact]
        public void PaintingFollowsAutoRefreshPaintingEnabledAndReset()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                manager.AutoRefresh = false;
                PlotPadTests.AddSine(manager, Color.Red);
                host.Pump(300);
                // With AutoRefresh off, adding a plot draws nothing until Refresh is called.
                Assert.Equal(0, host.Count(Color.Red));

                manager.PaintingEnabled = false;
                manager.Refresh();
                host.Pump(300);
                Assert.Equal(0, host.Count(Color.Red));

                manager.PaintingEnabled = true;
                manager.Refresh();
                host.Pump(300);
                Assert.True(host.Count(Color.Red) > 200);

                manager.AutoRefresh = true;
                manager.PaintingEnabled = false;
                manager.Reset();
                // Reset turns AutoRefresh off and painting back on, whatever they were before.
                Assert.False(manager.AutoRefresh);
                Assert.True(manager.PaintingEnabled);
            }
        }

        /// <summary>A point that takes a millisecond to read its y value, so a paint is slow on any machine.</summary>
        private class SlowTupel : Tupel, ITupel
        {
            /// <summary>
            /// The base constructor copies the source point, so the replacement keeps its x, y and
            /// time.
            /// </summary>
            public SlowTupel(ITupel source) : base(source) { }

            public new double YValue
            {
                get { Thread.Sleep(1); return base.YValue; }
                set { base.YValue = value; }
            }
        }

        [Fact]
        public void WatchdogStopsAPaintThatRunsPastItsTimeOutOnlyWhileSwitchedOn()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                manager.AutoRefresh = false;
                IPlot plot = manager.AddPlot("slow");
                int n = 1500;
                double[] x = new double[n], y = new double[n];
                for (int i = 0; i < n; i++) { x[i] = i; y[i] = i % 100; }
                plot.Data.AddData(x, y);
                // Every stored point is replaced through the list's indexer, and each y read then
                // sleeps 1 ms, so a paint over 1500 points takes at least 1.5 s.
                for (int i = 0; i < n; i++) plot.Data.TupelList[i] = new SlowTupel(plot.Data.TupelList[i]);
                manager.PaintTimeOut = 1;

                manager.Watchdog = false;
                System.Diagnostics.Stopwatch full = System.Diagnostics.Stopwatch.StartNew();
                manager.Refresh();
                host.Pump(300);
                full.Stop();
                // With the watchdog off, the paint runs to its end and TimeOut stays false,
                // however long it takes.
                Assert.False(manager.TimeOut);
                Assert.True(full.ElapsedMilliseconds >= 2000);

                manager.Watchdog = true;
                System.Diagnostics.Stopwatch cut = System.Diagnostics.Stopwatch.StartNew();
                manager.Refresh();
                host.Pump(300);
                cut.Stop();
                host.Pump(300);
                Assert.True(manager.TimeOut);
                // With the watchdog on, the same paint is stopped, TimeOut is set, and the run is
                // shorter than the full paint.
                Assert.True(cut.ElapsedMilliseconds < full.ElapsedMilliseconds);
            }
        }
    }
}
