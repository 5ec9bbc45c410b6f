/*
 * Exercises the plot pad in a form through xunit tests. Each test opens a Host, adds data through
 * the pad's manager and pumps it. It then checks either how many pixels of a colour are drawn or
 * the state of the axis editor, settings dialog, title and message label. AddSine builds the
 * shared curve, and Type drives the Y axis editor with a click followed by an Enter key. Tests
 * that add data or text before Show check that the very first paint already uses it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BelneFen;
using Xunit;

namespace PlotPad.Tests
{
    /// <summary>The control's jobs, driven on a pad in a form.</summary>
    public class PlotPadTests
    {
        /// <summary>
        /// Adds 101 points for x from 0 to 10 in steps of 0.1, with y = 10·sin x, so y spans about
        /// −10 to 10 and peaks at 9.996 when x is 1.6. The line width of 3 widens the curve for the
        /// pixel counts.
        /// </summary>
        internal static IPlot AddSine(IPlotManager manager, Color colour)
        {
            IPlot plot = manager.AddPlot("sine");
            plot.PlotStyle.LineColor = colour;
            plot.PlotStyle.LineWidth = 3;
            for (int i = 0; i <= 100; i++) plot.Data.AddData(i / 10.0, 10 * Math.Sin(i / 10.0));
            return plot;
        }

        [Fact]
        public void YXCurveIsDrawnInItsColour()
        {
            using (Host host = new Host().Show())
            {
                IPlot plot = AddSine(host.Pad.Manager, Color.Red);
                host.Pump(1000);
                Assert.True(host.Count(Color.Red) > 200);

                // A stride of 0 is refused: it would keep the paint on one point until the watchdog.
                host.Pad.Manager.PaintTimeOut = 1;
                plot.Speed = 0;
                // Refresh forces a new paint with the zero stride and a timeout of 1, and the
                // curve must still be drawn.
                host.Pad.Manager.Refresh();
                host.Pump(1000);
                Assert.True(host.Count(Color.Red) > 200);
            }
        }

        [Fact]
        public void DataAddedRightAfterThePadIsMadeShowsAfterTheFirstPaint()
        {
            using (Host host = new Host())
            {
                AddSine(host.Pad.Manager, Color.Red);
                host.Show();
                // The Y scale has already fitted to the data, so its max is the sine's peak of
                // 9.996, which equals 10 to one decimal place.
                Assert.Equal(10, host.Pad.Manager.ScalesY[0].Max, 1);
                Assert.True(host.Count(Color.Red) > 200);
            }
        }

        [Theory]
        [InlineData(EPlotType.Yt)]
        [InlineData(EPlotType.Scope)]
        public void TimeChartsDrawTheirData(EPlotType type)
        {
            using (Host host = new Host().Show())
            {
                host.Pad.Manager.Type = type;
                host.Pad.Manager.AutoRefresh = true;
                IPlot plot = host.Pad.Manager.AddPlot("t");
                plot.PlotStyle.LineColor = Color.Lime;
                plot.PlotStyle.LineWidth = 3;
                // The 101 samples run 10 ms apart, from 1.5 s ago to 0.5 s ago, and their values
                // climb from 0 to 19 and restart five times.
                DateTime start = DateTime.Now.AddSeconds(-1.5);
                for (int i = 0; i <= 100; i++) plot.Data.AddData(start.AddMilliseconds(i * 10), i % 20);
                host.Pad.Manager.Refresh();
                host.Pump(500);
                // The curve spans the time axis, not one edge of it.
                Rectangle middle = new Rectangle(host.Pad.Width / 3, 0, host.Pad.Width / 3, host.Pad.Height);
                // Counts only the pixels between Width/3 and 2·Width/3; on a pad 300 wide that is
                // x from 100 to 199.
                Assert.True(host.Count(Color.Lime, middle) > 100);
            }
        }

        [Fact]
        public void AxisEditorAppliesATypedOrUnchangedMinimumAndRefusesOnesThatLeaveNoRange()
        {
            using (Host host = new Host().Show())
            {
                IPlotManager manager = host.Pad.Manager;
                AddSine(manager, Color.Red);
                host.Pump(500);
                IScale y = manager.ScalesY[0];
                // Keeps the fitted max so that a later entry can be one above it.
                double max = y.Max;

                // Typing a minimum switches off autofit and applies the value.
                Type(host, "-20");
                Assert.False(y.Fit);
                Assert.Equal(-20, y.Min);

                // A minimum above the max leaves no range, so it is refused and the minimum stays
                // at −20.
                Type(host, (max + 1).ToString());
                Assert.Equal(-20, y.Min);

                // Pressing Enter with the shown value unchanged closes the editor.
                Assert.False(Type(host, null).Visible);

                // A range narrower than the precision leaves the editor open.
                y.Min = 0;
                y.Max = 20;
                // The "R" format writes the double so that it reads back exactly, keeping it just
                // short of 20.
                Assert.True(Type(host, 19.99999999999999.ToString("R")).Visible);
                Assert.Equal(0, y.Min);

                // A box whose range starts at 10 takes 25 typed digit by digit.
                NumericTextBox bounded = new NumericTextBox(10, 99, false);
                bounded.Text = "2";
                bounded.Text += "5";
                Assert.Equal(25, bounded.Dvalue);
            }
        }

        /// <summary>
        /// Clicks the lower half of the Y axis and enters the text, or leaves the shown value, in
        /// the editor.
        /// </summary>
        private static NumericTextBox Type(Host host, string text)
        {
            // Clicks at x = 5, 60 pixels above the pad's bottom edge.
            Host.Raise(host.Pad, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, host.Pad.Height - 60, 0));
            NumericTextBox box = host.Find<NumericTextBox>(host.Pad);
            Assert.True(box.Visible);
            // A null text leaves whatever value the editor already shows.
            if (text != null) box.Text = text;
            // '\r' is the Enter key that commits the entry.
            Host.Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
            host.Pump(300);
            return box;
        }

        [Fact]
        public void OpenSettingsDialogIsRefreshedAfterTheEditorChangesALimit()
        {
            using (Host host = new Host().Show())
            {
                AddSine(host.Pad.Manager, Color.Red);
                host.Pad.ShowSettingsDlg();
                host.Pump(300);
                PropertyGrid grid = null;
                // Searches every open form except the host's for a PropertyGrid, and ?? keeps an
                // earlier find when a later form has none.
                foreach (Form f in Application.OpenForms)
                    if (f != host.Form) grid = host.Find<PropertyGrid>(f) ?? grid;
                bool refreshed = false;
                // Invalidated marks a repaint of the grid, which is how the test sees that it was
                // refreshed.
                grid.Invalidated += delegate { refreshed = true; };
                Type(host, "-20");
                Assert.True(refreshed);
                grid.FindForm().Close();
            }
        }

        [Fact]
        public void TitleShowsItsText()
        {
            using (Host host = new Host())
            {
                // The text is set before Show, so the first layout must already include the title.
                host.Pad.TitleText = "Measured values";
                host.Show();
                Title title = host.Find<Title>(host.Pad);
                Assert.True(title.Visible);
                Assert.Equal("Measured values", title.Text);
                Assert.True(host.Count(Color.Black, title.Bounds) > 20);
            }
        }

        [Fact]
        public void MessageSentWhileAPlotIsSavedShowsOnThePad()
        {
            using (Host host = new Host().Show())
            {
                IPlot plot = AddSine(host.Pad.Manager, Color.Red);
                // A new GUID in N format gives a file name that no other test run shares.
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ppp");
                plot.SaveToFile(file);
                host.Pump(300);
                Label label = host.Message();
                Assert.True(label.Visible);
                Assert.Equal("Plot saved.", label.Text);
                // The label must sit inside the plotting area, right of the Y axis text and above
                // the X axis text.
                Assert.True(label.Left > host.Pad.Manager.TotalTextWidthYAxis);
                Assert.True(label.Bottom < host.Pad.Height - host.Pad.Manager.TotalTextHeightXAxis);
            }
        }
    }
}
