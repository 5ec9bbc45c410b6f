/*
 * Pops up a small editor over a plot's axis area so the user can type a new minimum or maximum for
 * the scale that was clicked. Activate hit-tests the mouse position against the horizontal axis
 * band (t or X scales, by plot type) or the vertical axis strip. It then picks the scale and
 * whether its minimum or maximum is edited, fills the matching text box, and styles, sizes and
 * places the control. Pressing Enter in either box parses the value, checks it against the
 * opposite limit and CheckPrecision, writes it to the scale with Fit cleared, then hides the
 * control, updates the parent's settings dialog and refreshes the manager. Parent must be set
 * before any of this, since it supplies the manager the methods lock on and read from.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
namespace BelneFen
{
    ///////////////////////////////////////////////////////////////////////
    // Summary:
    //      InputWizard is a usercontrol, which prompts the user as to a value
    //    the user would like to enter in accordance with a plotpad scale.
    ///////////////////////////////////////////////////////////////////////
    internal class InputWizard : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Plot pad that hosts this control; source of colors, font and the manager.
        /// </summary>
        private PlotPad parent;
        /// <summary>
        /// Manager cached from Parent; holds plot type, scales and layout sizes, and is the lock
        /// object for the key handlers.
        /// </summary>
        private IPlotManager org;
        /// <summary>
        /// True when the minimum of currentscale is being edited, false for the maximum; set by
        /// Activate and read on Enter.
        /// </summary>
        private bool minimumselected;
        /// <summary>
        /// Scale picked by the last Activate; the key handlers write the new limit to it.
        /// </summary>
        private IScale currentscale;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox textBox1;
        private NumericTextBox numericTextBox1;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Hides the inherited Control.Parent. Setting it also caches the pad's manager in org;
        /// assigning null leaves the previous org in place.
        /// </summary>
        public PlotPad Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value;
                if (this.parent != null)
                {
                    this.org = this.parent.Manager;
                }
            }
        }

        /// <summary>
        /// for a t scale, defines the format of the date.
        /// </summary>
        private string textformat = "MM/dd/yyyy HH:mm:ss.fff";
        public InputWizard()
            {
            InitializeComponent();

                return;
            }
        /// <summary>
        /// Activates the InputWizard at the specified mouse event location
        /// </summary>
        /// <param name="args"></param>
        public void Activate(MouseEventArgs args)
        {
            float yvalue = 0;
            float start = 0;
            float axisheight = 0;
            List<IScale> scales = new List<IScale>();
            TextBox tbox = null;
            string val = "";
            // Without a parent, org has not been set, so nothing can be hit-tested.
            if (this.parent == null)
            {
                return;
            }
          
            // Both boxes start hidden so that only the one chosen below is shown.
            numericTextBox1.Hide();
            textBox1.Hide();
            // Holds the drawing object while layout sizes and scale fonts are read, serializing
            // with other code that locks it.
            lock (org.GDI)
            {

                // A Yt plot edits dates in the plain text box; a YX plot edits numbers in the
                // numeric box. Other plot types leave scales empty and tbox null.
                switch (org.Type)
                {
                    case EPlotType.Yt:
                        axisheight = org.TotalTextHeight_tAxis;
                        scales = org.Scalest;
                        tbox = textBox1;
                        break;
                    case EPlotType.YX:
                        axisheight = org.TotalTextHeightXAxis;
                        scales = org.ScalesX;
                        tbox = this.numericTextBox1;
                        break;
                }
                // True when the click falls inside the band of horizontal axis labels at the
                // bottom of the display.
                if (args.Y >= org.DisplayRect.Height - axisheight)
                {
                    for (int i = 0; i < scales.Count; i++)
                    {
                        if (scales[i].Style.ShowScale)
                        {
                            // Each shown scale takes a band twice its font height, stacked upward
                            // from the bottom. With two scales of height 10, a click 15 pixels
                            // above the bottom selects the first, one 30 pixels above selects the
                            // second.
                            yvalue += 2 * scales[i].Scalefont.GetHeight(this.org.GDIbuffer.Graphics.DpiY);
                            {
                                if (args.Y >= org.DisplayRect.Height - yvalue)
                                {
                                    this.currentscale = scales[i];
                                    break;
                                }
                            }
                        }
                    }
                    // The left half of the axis edits the minimum and the right half edits the
                    // maximum.
                    start = org.DisplayRect.Width / 2;
                    if (args.X <= start)
                    {
                        this.minimumselected = true;
                        if (org.Type == EPlotType.Yt)
                        {
                            // Minticks and Maxticks are DateTime ticks. A value outside the
                            // DateTime range throws here.
                            // This uses the current culture, as the parse on Enter does, so the
                            // shown text round-trips through TryParseExact with the same
                            // textformat.
                            val = new DateTime(currentscale.Minticks).ToString(textformat);
                        }
                        else
                        {
                            val = currentscale.Min.ToString();
                        }
                        label1.Text = this.currentscale.Name + ": Enter new Minimum";
                        this.Left = 0;
                    }
                    else
                    {
                        this.minimumselected = false;
                        if (org.Type == EPlotType.Yt)
                        {
                            val = new DateTime(currentscale.Maxticks).ToString(textformat);
                        }
                        else
                        {
                            val = currentscale.Max.ToString();
                        }
                        label1.Text = this.currentscale.Name + ": Enter new Maximum";
                    }
                    // Text and fonts must be in place before SetDimensions, which measures the
                    // label with its current font.
                    tbox.Text = val;
                    tbox.Show();
                    tbox.Enabled = true;
                    this.SetStyles();
                    this.SetDimensions();
                    if (this.minimumselected)
                    {
                        // The minimum editor sits just right of the vertical axis labels; the
                        // maximum editor is flush with the right edge.
                        this.Left = (int)org.TotalTextWidthYAxis;
                    }
                    else
                    {
                        this.Left = org.DisplayRect.Width - this.Width;
                    }
                    // Places the editor directly above the horizontal axis band.
                    this.Top = org.DisplayRect.Height - (int)axisheight - this.Height;
                    this.Show();
                    tbox.Focus();
                }
                else if (args.X < org.TotalTextWidthYAxis)
                {
                    yvalue = 0;
                    scales = org.ScalesY;
                    tbox = this.numericTextBox1;
                    // Vertical midpoint of the plot area above the horizontal axis; the lower half
                    // edits the minimum, since screen Y grows downward.
                    start = (org.DisplayRect.Height - axisheight) / 2f;
                    // Scales are walked from last to first, so the last shown scale owns the
                    // leftmost strip. With widths 40 (last) and 30, X = 50 selects the one before
                    // it.
                    for (int i = scales.Count - 1; i >= 0; i--)
                    {
                        if (scales[i].Style.ShowScale)
                        {
                            yvalue += scales[i].GetMaxTextWidth();
                            if (args.X <= yvalue)
                            {
                                this.currentscale = scales[i];
                                break;
                            }
                        }
                    }
                    if (args.Y >= start)
                    {
                        //minimum
                        this.minimumselected = true;
                        label1.Text = this.currentscale.Name + ": Enter new Minimum";
                        tbox.Text = currentscale.Min.ToString();
                    }
                    else
                    {
                        //maximum
                        this.minimumselected = false;
                        label1.Text = this.currentscale.Name + ": Enter new Maximum";
                        tbox.Text = currentscale.Max.ToString();
                    }
                    tbox.Show();
                    tbox.Enabled = true;
                    this.SetStyles();
                    this.SetDimensions();
                    this.Left = (int)org.TotalTextWidthYAxis;
                    if (!this.minimumselected)
                    {
                        // The maximum editor is placed at the top of the display, the minimum
                        // editor just above the horizontal axis.
                        this.Top = 0;
                    }
                    else
                    {
                        this.Top = org.DisplayRect.Height - (int)axisheight - this.Height;
                    }
                    this.Show();
                    tbox.Focus();
                }
                else
                {
                    // A click anywhere else closes the editor.
                    this.Hide();
                }
            }
            return;
        }
        /// <summary>
        /// Copies the pad's colors and font to the control, the label and both boxes, whichever box
        /// is shown.
        /// </summary>
        private void SetStyles()
        {
            this.BackColor = this.parent.ControlColor;
            this.label1.BackColor = this.parent.ControlColor;
            this.label1.Font = this.parent.TextFont;
            this.label1.ForeColor = this.parent.TextColor;
            this.textBox1.Font = this.parent.TextFont;
            this.textBox1.ForeColor = this.parent.TextColor;
            this.textBox1.BackColor = this.parent.ControlColor;
            this.numericTextBox1.Font = this.parent.TextFont;
            this.numericTextBox1.ForeColor = this.parent.TextColor;
            this.numericTextBox1.BackColor = this.parent.ControlColor;
            return;
        }
        /// <summary>
        /// Sizes the control from the measured label text; the label and both boxes get the same
        /// width, so the box is as wide as the prompt.
        /// </summary>
        private void SetDimensions()
        {
            Graphics gr = this.label1.CreateGraphics();
            int tempwidth;
            SizeF s = new SizeF(gr.MeasureString(this.label1.Text, label1.Font));
            gr.Dispose();
            label1.Height = (int)s.Height;
            this.label1.Left = 0;
            tempwidth = (int)s.Width;
            if (this.textBox1.Enabled)
            {
                gr = this.textBox1.CreateGraphics();
                s = new SizeF(gr.MeasureString(this.textBox1.Text, this.textBox1.Font));
                gr.Dispose();
                this.textBox1.Top = this.label1.Height;
                this.textBox1.Left = 0;
                // Stacks the text box under the label and makes the control tall enough for both.
                this.Height = this.label1.Height + textBox1.Height;
            }
            else
            {
                gr = this.numericTextBox1.CreateGraphics();
                s = new SizeF(gr.MeasureString(this.numericTextBox1.Text, this.numericTextBox1.Font));
                gr.Dispose();
            }
            label1.Width = tempwidth;
            this.textBox1.Width = tempwidth;
            this.numericTextBox1.Width = tempwidth;
            // Activate sets Top again after this call, according to which limit is edited.
            this.Top=this.org.DisplayRect.Height - this.Height;
            return;

        }
        /// <summary>
        /// Returns false when a new range would be too narrow or too wide. Callers pass the lower
        /// value first, but the absolute difference makes the order irrelevant.
        /// </summary>
        private bool CheckPrecision(object min, object max)
        {
            //check limits
            lock (org)
            {
                switch (this.currentscale.Scaletype)
                {
                    case EScaleType.t:
                        long tmin = Convert.ToInt64(min);
                        long tmax = Convert.ToInt64(max);
                        // A time range must span at least one millisecond, i.e. 10,000 ticks.
                        TimeSpan minimal = new TimeSpan(0, 0, 0, 0, 1);
                        TimeSpan totaltime = new TimeSpan(tmax - tmin);
                        if (Math.Abs(totaltime.Ticks) < minimal.Ticks)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    default:
                        // With Precision 3 the span must lie between 0.001 and 1000. Min 0 with
                        // max 0.0005 fails, as does min 0 with max 5000.
                        double smallest = Math.Pow(10.0, Parent.Manager.Precision * -1);
                        double largest = Math.Pow(10.0, (double)Parent.Manager.Precision);
                        double mind = Convert.ToDouble(min);
                        double maxd = Convert.ToDouble(max);
                        if (Math.Abs(maxd - mind) < smallest || Math.Abs(maxd - mind) > largest)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                }
            }
        }
        #region Event Handlers
        /// <summary>
        /// Escape (27) hides the editor; Enter (13) applies the typed number.
        /// </summary>
        private void numericTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            lock (this.org)
            {
            if (e.KeyChar == 27)
            {
                this.Hide();
            }

            if (e.KeyChar == 13)
            {
                if (this.minimumselected)
                {
                    // A new minimum is applied only when it is below the current maximum.
                    // Otherwise the editor simply closes with the scale unchanged.
                    if (this.numericTextBox1.Dvalue < this.currentscale.Max)
                    {
                        // On a failed range check the method returns with the editor still open,
                        // so the user can correct the value.
                        if (!CheckPrecision(this.numericTextBox1.Dvalue, currentscale.Max))
                        {
                            return;
                        }
                        // Clearing Fit makes the scale keep the typed limit instead of fitting
                        // itself to the data.
                        this.currentscale.Fit = false;
                        this.currentscale.Min = this.numericTextBox1.Dvalue;
                    }
                }
                else
                {
                    if (this.numericTextBox1.Dvalue > this.currentscale.Min)
                    {
                        if (!CheckPrecision(currentscale.Min, this.numericTextBox1.Dvalue))
                        {
                            return;
                        }
                        this.currentscale.Fit = false;
                        this.currentscale.Max = this.numericTextBox1.Dvalue;
                    }
                }
                // Hiding happens before the settings dialog and the plot are refreshed with the
                // new limit.
                this.Hide();
                if (this.parent!=null)
                    this.parent.UpdateSettingsDlg();
                this.parent.Manager.Refresh();
            }
        }
        }
        /// <summary>
        /// Date counterpart of the numeric handler; compares and stores DateTime ticks through
        /// Minticks and Maxticks.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            lock (this.org)
            {
                if (e.KeyChar == 27)
            {
                this.Hide();
            }

            if (e.KeyChar == 13)
            {
                // Uses the current culture, matching the one Activate formatted the shown text
                // with.
                IFormatProvider format = new CultureInfo(System.Globalization.CultureInfo.CurrentCulture.ToString());
                DateTime result;
                // Text that does not match textformat closes the editor without changing the
                // scale.
                if (!DateTime.TryParseExact(this.textBox1.Text, textformat, format, DateTimeStyles.NoCurrentDateDefault, out result))
                {
                    this.Hide();
                    return;
                }
                if (this.minimumselected)
                {
                    if (result.Ticks < this.currentscale.Maxticks)
                    {
                        if (!CheckPrecision(result.Ticks, this.currentscale.Maxticks))
                        {
                            return;
                        }

                        this.currentscale.Fit = false;
                        this.currentscale.Minticks = result.Ticks;
                    }
                }
                else
                {
                    if (result.Ticks > this.currentscale.Minticks)
                    {
                        if (!CheckPrecision(this.currentscale.Minticks, result.Ticks))
                        {
                            return;
                        }

                        this.currentscale.Fit = false;
                        this.currentscale.Maxticks = result.Ticks;
                    }
                }
                this.Hide();
                if (this.parent!=null)
                    this.parent.UpdateSettingsDlg();
                this.parent.Manager.Refresh();
            }
        }
        }
        /// <summary>
        /// Hovering over the control or either box gives the control focus.
        /// </summary>
        private void InputWizard_MouseHover(object sender, EventArgs e)
        {
            this.Focus();

            return;
        }
        private void numericTextBox1_MouseHover(object sender, EventArgs e)
        {
            this.Focus();

            return;
        }
        private void textBox1_MouseHover(object sender, EventArgs e)
        {
            this.Focus();

            return;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both boxes share the same location under the label; Activate shows only one. AutoSize
        /// with GrowAndShrink lets the control follow its children's sizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.numericTextBox1 = new NumericTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(0, 16);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(122, 20);
            this.textBox1.TabIndex = 0;
            this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            this.textBox1.MouseHover += new System.EventHandler(this.textBox1_MouseHover);
            // 
            // numericTextBox1
            // 
            this.numericTextBox1.IsInteger = false;
            this.numericTextBox1.Location = new System.Drawing.Point(0, 16);
            this.numericTextBox1.Margin = new System.Windows.Forms.Padding(0);
            this.numericTextBox1.Max = double.MaxValue;
            this.numericTextBox1.Min = double.MinValue;
            this.numericTextBox1.Name = "numericTextBox1";
            this.numericTextBox1.Size = new System.Drawing.Size(122, 20);
            this.numericTextBox1.TabIndex = 1;
            this.numericTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericTextBox1_KeyPress);
            this.numericTextBox1.MouseHover += new System.EventHandler(this.numericTextBox1_MouseHover);
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "label1";
            // 
            // InputWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericTextBox1);
            this.Controls.Add(this.textBox1);
            this.Name = "InputWizard";
            this.Size = new System.Drawing.Size(125, 39);
            this.MouseHover += new System.EventHandler(this.InputWizard_MouseHover);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
