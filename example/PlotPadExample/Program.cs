using System;
using System.Drawing;
using System.Windows.Forms;
using BelneFen;

namespace PlotPadExample
{
    /// <summary>
    /// Hosts a PlotPad in a form and shows a sine curve until the window is closed.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "PlotPad example";
            form.ClientSize = new Size(640, 480);

            PlotPad pad = new PlotPad();
            pad.Dock = DockStyle.Fill;
            pad.TitleText = "Sine curve";
            form.Controls.Add(pad);

            IPlot plot = pad.Manager.AddPlot("sine");
            plot.PlotStyle.LineColor = Color.Blue;
            for (int i = 0; i <= 200; i++)
            {
                double x = i * Math.PI / 50;
                plot.Data.AddData(x, Math.Sin(x));
            }

            Application.Run(form);
        }
    }
}
