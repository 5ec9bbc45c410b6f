using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using BelneFen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlotPad.Tests
{
    /// <summary>
    /// A form holding a PlotPad, as a program hosts it, with helpers to let it paint and to look
    /// at what it shows on the screen.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly BelneFen.PlotPad Pad = new BelneFen.PlotPad();
        private static readonly System.Reflection.FieldInfo Painting =
            typeof(PlotManager).GetField("painting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        public Host()
        {
            Form.StartPosition = FormStartPosition.Manual;
            Form.Location = new Point(0, 0);
            Form.ClientSize = new Size(500, 400);
            Pad.Dock = DockStyle.Fill;
            Form.Controls.Add(Pad);
        }

        public Host Show()
        {
            Form.Show();
            Pump(1500);
            return this;
        }

        /// <summary>
        /// Runs the message loop for a while and waits for the paint thread, also for a paint that
        /// is asked for and not yet begun, or that runs once more after the current one.
        /// </summary>
        public void Pump(int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms || Pad.Manager.IsPainting || (bool)Painting.GetValue(Pad.Manager))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
                if (watch.ElapsedMilliseconds > 20000) break;
            }
        }

        /// <summary>What the pad shows on the screen.</summary>
        public Bitmap Shot()
        {
            Bitmap bitmap = new Bitmap(Pad.Width, Pad.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.CopyFromScreen(Pad.PointToScreen(Point.Empty), Point.Empty, Pad.Size);
            return bitmap;
        }

        public int Count(Color colour)
        {
            return Count(colour, new Rectangle(Point.Empty, Pad.Size));
        }

        public int Count(Color colour, Rectangle area)
        {
            int n = 0;
            using (Bitmap bitmap = Shot())
                for (int x = Math.Max(0, area.Left); x < Math.Min(bitmap.Width, area.Right); x++)
                    for (int y = Math.Max(0, area.Top); y < Math.Min(bitmap.Height, area.Bottom); y++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        if (c.R == colour.R && c.G == colour.G && c.B == colour.B) n++;
                    }
            return n;
        }

        public T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T) return (T)c;
                T inner = Find<T>(c);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>The line on the pad that shows user messages.</summary>
        public Label Message()
        {
            foreach (Control c in Pad.Controls)
                if (c is Label) return (Label)c;
            return null;
        }

        /// <summary>Calls a protected On... method of a control as WinForms would.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(control, new object[] { e });
        }

        public void Dispose()
        {
            Pump(0);
            Form.Close();
            Form.Dispose();
            Application.DoEvents();
            // libgdiplus is not safe against finalizers freeing drawing objects while the next
            // pad paints, so they are run here.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
