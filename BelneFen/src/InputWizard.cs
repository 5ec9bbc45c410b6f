/*
 * An in-place editor laid over a plot lets the user type a new minimum or maximum for one scale.
 * Activate takes a mouse position and uses the plot type and the axis text band that was clicked
 * to pick a scale and one of its ends. It then fills the label and the matching text box with the
 * current value, styles and sizes itself from the parent, and places itself beside that axis.
 * Pressing Enter in a box parses the entry, checks it against the other end with CheckPrecision,
 * writes it to the scale, hides the editor and refreshes the plot; Escape only hides it.
 * currentscale and minimumselected carry the choice from Activate into the key handlers, and
 * Parent must be set first because org is taken from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;

namespace BelneFen
{
    /// <exclude />
    internal class InputWizard : UserControl
    {
        #region Member variables

        /// <summary>
        /// Date and time entry used for time scales; numericTextBox1 is used for numeric scales.
        /// Both share one location and size, and Activate shows only one of them.
        /// </summary>
        private System.Windows.Forms.TextBox textBox1;
        private NumericTextBox numericTextBox1;
        private System.Windows.Forms.Label label1;

        private System.ComponentModel.IContainer components = null;
        private PlotPad parent = null;
        /// <summary>
        /// Plot manager, assigned only through the Parent setter; Activate and the key handlers
        /// read and lock it.
        /// </summary>
        private IPlotManager org = null;

        /// <summary>
        /// True when the minimum end is being edited and false for the maximum; set by Activate and
        /// read on Enter.
        /// </summary>
        private bool minimumselected = false;
        private IScale currentscale = null;
        /// <summary>
        /// Date part, a space, then time part. Activate formats the current value with this string
        /// and textBox1_KeyPress parses with the same string, so a shown value can be entered again
        /// unchanged.
        /// </summary>
        private string textformat = BelneFen.Properties.Resources.TimeFormatExt_DatePart + " "
                + BelneFen.Properties.Resources.TimeFormatExt_TimePart;

        #endregion

        #region Constructors

        public InputWizard()
        {
            InitializeComponent(); 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides Control.Parent. Setting a non-null PlotPad also caches its Manager in org; setting
        /// null leaves org as it was.
        /// </summary>
        public new PlotPad Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                if (parent != null) org = parent.Manager;
            }
        }

        #endregion

        #region Protected member functions

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The two text boxes overlap at (0,16). SetDimensions later resizes both to the width of
        /// the label and moves the label and textBox1.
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

        #endregion

        #region Public member functions

        public void Activate(MouseEventArgs args)
        {
            try
            {
                float offsetx = 0, visibleheight = 0, textheight = 0;
                List<IScale> scales = new List<IScale>();
                TextBox tb = null;
                string val = "";
                int i = 0;

                // Returns before org is touched, because org is only assigned together with
                // parent.
                if (parent == null) return;

                // Hides both boxes so that only the one chosen below becomes visible.
                numericTextBox1.Hide();
                textBox1.Hide();

                lock (org.GDI)
                {
                    // Picks, by plot type, the height of the bottom text band, the scales drawn
                    // there and the box that edits them: time scales use textBox1 and YX plots use
                    // the numeric box.
                    if (org.Type == EPlotType.Yt)
                    {
                        textheight = org.TotalTextHeight_tAxis;
                        scales= org.Scalest;
                        tb = textBox1;
                    }
                    else if (org.Type == EPlotType.YX)
                    {
                        textheight = org.TotalTextHeightXAxis;
                        scales = org.ScalesX;
                        tb = numericTextBox1;
                    }
                    else if (org.Type == EPlotType.Scope)
                    {
                        textheight = org.TotalTextHeight_tAxis;
                        scales = org.Scalest;
                        tb = textBox1;
                    }

                    // Click lies in the bottom axis text band. Example: with a display height of
                    // 400 and textheight 60, this holds for Y of 340 or more.
                    if (args.Y >= (org.DisplayRect.Height - textheight))
                    {
                        // Scope plots do not allow editing from the bottom band.
                        if (org.Type == EPlotType.Scope) return;

                        // Fallback when no visible scale band contains the click; the left half of
                        // the display edits the minimum.
                        currentscale = scales[0];
                        offsetx = org.DisplayRect.Width / 2;

                        //Get the current scale
                        for (i = 0; i < scales.Count; i++)
                        {
                            // Sums band heights of the visible scales from the bottom upward:
                            // three font heights for an extended time format, two otherwise.
                            // Example: font height 12, display height 400, two plain scales and a
                            // click at Y=370. The first band reaches 376, which is below the
                            // click; the second reaches 352, which matches, so scales[1] is
                            // chosen.
                            if (scales[i].Style.ShowScale)
                            {
                                if (scales[i].Scaletype == EScaleType.t
                                    && scales[i].TimeFormat == ETimeFormat.Extended)
                                {
                                    visibleheight += 3 * scales[i].Scalefont.GetHeight(org.GDIbuffer.Graphics.DpiY);
                                }
                                else
                                    visibleheight += 2 * scales[i].Scalefont.GetHeight(org.GDIbuffer.Graphics.DpiY);

                                if (args.Y >= org.DisplayRect.Height - visibleheight)
                                {
                                    currentscale = scales[i];
                                    break;
                                }
                            }
                        }

                        //Get the minimum or maximum
                        if (args.X <= offsetx)
                        {
                            minimumselected = true;
                            if (org.Type == EPlotType.Yt)
                            {
                                // Time values are shown as DateTime text in textformat so that
                                // textBox1_KeyPress can parse them back.
                                val = new DateTime(currentscale.Minticks).ToString(textformat);
                            }
                            else
                            {
                                val = currentscale.Min.ToString();
                            }
                            label1.Text = currentscale.Name + BelneFen.Properties.Resources.ScaleWizardInputMessageMin;
                            this.Left = 0;
                        }
                        else
                        {
                            minimumselected = false;
                            if (org.Type == EPlotType.Yt)
                            {
                                val = new DateTime(currentscale.Maxticks).ToString(textformat);
                            }
                            else
                            {
                                val = currentscale.Max.ToString();
                            }
                            label1.Text = currentscale.Name + BelneFen.Properties.Resources.ScaleWizardInputMessageMax;
                        }

                        // Text is set before SetDimensions, which measures label1.Text and sizes
                        // both boxes from it.
                        tb.Text = val;
                        tb.Show();
                        tb.Enabled = true;

                        SetStyles();
                        SetDimensions();

                        // The minimum sits just right of the Y axis text and the maximum against
                        // the right edge. This and the Top below override the position
                        // SetDimensions set.
                        if (minimumselected) this.Left = (int)org.TotalTextWidthYAxis;
                        else this.Left = org.DisplayRect.Width - this.Width;

                        this.Top = org.DisplayRect.Height - (int)textheight - this.Height;
                        this.Show();
                        tb.Focus();
                    }
                    else
                    {
                        currentscale = scales[0];
                        // Click is inside the left Y axis text band; clicks elsewhere hide the
                        // editor.
                        if (args.X < org.TotalTextWidthYAxis)
                        {
                            offsetx = 0;
                            scales = org.ScalesY;
                            tb = numericTextBox1;

                            // Vertical middle of the area above the bottom band. Clicks below it
                            // edit the minimum and clicks above it edit the maximum.
                            visibleheight = (org.DisplayRect.Height - textheight)/2;
                            // Walks the Y scales from last to first, adding up each visible
                            // scale's widest label. Example: widths 40 then 30 give X ranges 0–40
                            // for the last scale and 40–70 for the one before, so a click at X=55
                            // picks the second-to-last.
                            for (i = (scales.Count-1); i >= 0; i--)
                            {
                                if (scales[i].Style.ShowScale)
                                {
                                    offsetx += scales[i].GetMaxTextWidth();

                                    if (args.X <= offsetx)
                                    {
                                        currentscale = scales[i];
                                        break;
                                    }
                                }
                            }

                            if (args.Y >= visibleheight)
                            {
                                minimumselected = true;
                                label1.Text = currentscale.Name + BelneFen.Properties.Resources.ScaleWizardInputMessageMin;
                                tb.Text = currentscale.Min.ToString();
                                
                            }
                            else
                            {
                                minimumselected = false;
                                label1.Text = currentscale.Name + BelneFen.Properties.Resources.ScaleWizardInputMessageMax;
                                tb.Text = currentscale.Max.ToString();
                            }

                            tb.Show();
                            tb.Enabled = true;

                            SetStyles();
                            SetDimensions();

                            this.Left = (int)org.TotalTextWidthYAxis;

                            // The maximum editor sits at the top; the minimum editor sits just
                            // above the bottom band.
                            if (!minimumselected) this.Top = 0;
                            else this.Top = org.DisplayRect.Height - (int)textheight - this.Height;

                            this.Show();
                            tb.Focus();
                        }
                        else this.Hide();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported with the method name and not rethrown, so a failed
                // activation leaves the editor as it was.
                string s = this.ToString() + ".Activate";
                ErrorReport.Report(e, s);
            }
        }

        #endregion

        #region Private member functions

		/// <summary>Applies the visual style of the parent.</summary>
		private void SetStyles()
		{
            try
            {
                // Colours and font come from the parent on every activation, so later style
                // changes on the PlotPad take effect here.
                this.BackColor = parent.ControlColor;
                label1.BackColor = parent.ControlColor;
                label1.Font = parent.TextFont;
                label1.ForeColor = parent.TextColor;

                textBox1.Font = parent.TextFont;
                textBox1.ForeColor = parent.TextColor;
                textBox1.BackColor = parent.ControlColor;

                numericTextBox1.Font = parent.TextFont;
                numericTextBox1.ForeColor = parent.TextColor;
                numericTextBox1.BackColor = parent.ControlColor;
            }
            catch (Exception e)
            {
                string s = this.ToString() + ".SetStyles";
                ErrorReport.Report(e, s);
            }
		}

        private void SetDimensions()
        {
            try
            {
                // Only the label's measured width sets the width of the label and of both boxes.
                Graphics graphics = label1.CreateGraphics();
                SizeF sizea = new SizeF(graphics.MeasureString(label1.Text, label1.Font));
                graphics.Dispose();
                if (currentscale != null)
                {
                    if (currentscale.Scaletype == EScaleType.t)
                    {
                        // Time scales widen by 30%. Example: a label measuring 80 px becomes 104
                        // px.
                        sizea.Width *= 1.3f;
                    }
                }
                
                label1.Height = (int)sizea.Height;
                label1.Left = 0;
                int width = (int)sizea.Width;

                if (textBox1.Enabled)
                {
                    Graphics graphics2 = textBox1.CreateGraphics();
                    sizea = new SizeF(graphics2.MeasureString(textBox1.Text, textBox1.Font));
                    graphics2.Dispose();

                    // Stacks the box under the label and makes the control exactly as tall as the
                    // two together.
                    textBox1.Top = label1.Height;
                    textBox1.Left = 0;
                    this.Height = label1.Height + textBox1.Height;
                }
                else
                {
                    Graphics graphics2 = numericTextBox1.CreateGraphics();
                    sizea = new SizeF(graphics2.MeasureString(numericTextBox1.Text, numericTextBox1.Font));
                    graphics2.Dispose();
                }

                label1.Width = width;
                textBox1.Width = width;
                numericTextBox1.Width = width;
                // Bottom-aligns the control; Activate overwrites Top afterwards.
                this.Top = org.DisplayRect.Height - this.Height;
            }
            catch (Exception e)
            {
                string s = this.ToString() + ".SetDimensions";
                ErrorReport.Report(e, s);
            }

        }

		private void numericTextBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
				lock (org)
				{
                    // Escape hides the editor; processing continues, but only Enter changes
                    // anything.
                    if (e.KeyChar == (char)27) this.Hide();
					if (e.KeyChar == '\r')
					{
						if (minimumselected)
						{
                            // A new minimum is taken only while it stays below the current
                            // maximum; otherwise nothing changes but the editor still closes and
                            // the plot refreshes.
                            if (numericTextBox1.Dvalue < currentscale.Max)
                            {
                                // If the range fails CheckPrecision, the method returns with the
                                // editor still open so the entry can be corrected.
                                if (!CheckPrecision(numericTextBox1.Dvalue, currentscale.Max)) return;
                                // Fit is cleared before the new limit is assigned.
                                currentscale.Fit = false;
                                currentscale.Min = numericTextBox1.Dvalue;
                            }
						}
						else
						{
                            // Mirror of the minimum case: a new maximum must exceed the current
                            // minimum.
                            if (numericTextBox1.Dvalue > currentscale.Min)
                            {
                                if (!CheckPrecision(currentscale.Min, numericTextBox1.Dvalue)) return;
                                currentscale.Fit = false;
                                currentscale.Max = numericTextBox1.Dvalue;
                            }   
						}

                        this.Hide();
                        if (parent != null)
                        {
                            parent.UpdateSettingsDlg();
                        }
                        parent.Manager.Refresh();
					}
				}
			}
			catch (Exception ex)
			{
				string s = this.ToString() + ".numericTextBox1_KeyPress";
                ErrorReport.Report(ex, s);
			}	
		}

		private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
                lock (org)
                {
                    if (e.KeyChar == (char)27) this.Hide();

                    if (e.KeyChar == '\r')
                    {
                        // Parses against a culture built from the current culture's name, matching
                        // the ToString call in Activate that used the current culture.
                        IFormatProvider provider = new CultureInfo(CultureInfo.CurrentCulture.ToString());

                        DateTime dt;
                        // NoCurrentDateDefault makes text without a date fall on 1 January of year
                        // 1, not today. Text that does not fit textformat closes the editor
                        // without a change.
                        if (!DateTime.TryParseExact(textBox1.Text, textformat, provider
                            , DateTimeStyles.NoCurrentDateDefault, out dt))
                        {
                            this.Hide();
                            return;
                        }

                        if (minimumselected)
                        {
                            // Compares and stores raw ticks, so the same ordering rule as the
                            // numeric handler applies to times.
                            if (dt.Ticks < currentscale.Maxticks)
                            {
                                if (!CheckPrecision(dt.Ticks, currentscale.Maxticks)) return;
                                currentscale.Fit = false;
                                currentscale.Minticks = dt.Ticks;
                            }
                        }
                        else
                        {
                            if (dt.Ticks > currentscale.Minticks)
                            {
                                if (!CheckPrecision(currentscale.Minticks, dt.Ticks)) return;
                                currentscale.Fit = false;
                                currentscale.Maxticks = dt.Ticks;
                            }
                        }

                        this.Hide();
                        if (parent != null)
                        {
                            parent.UpdateSettingsDlg();
                        }
                        parent.Manager.Refresh();
                    }
                }
			}
			catch (Exception ex)
			{
				string s = this.ToString() + ".textbox1_KeyPress";
                ErrorReport.Report(ex, s);
			}	
		}

		/// <summary>Checks wether desired scale range is currently representable.</summary>
		private bool CheckPrecision(object min, object max)
		{
			try
			{

                lock (org)
                {
                    // min and max are unboxed by scale type. Time scales need boxed long ticks and
                    // other scales boxed doubles, because unboxing to any other type throws and
                    // ends in the catch, which returns false.
                    switch (currentscale.Scaletype)
                    {
                        case EScaleType.t: //time axis
                            long tmin = (long)min;
                            long tmax = (long)max;

                            TimeSpan minimal = new TimeSpan(0, 0, 0, 0, 1); //one millisecond
                            TimeSpan totaltime = new TimeSpan(tmax - tmin);

                            // A time range must be at least one millisecond, which is 10,000
                            // ticks. Example: a span of 5,000 ticks is rejected.
                            if (Math.Abs(totaltime.Ticks) < minimal.Ticks)
                                return false;
                            else
                                return true;

                        default:

                            // With Precision P, the numeric range width must lie between 10^-P and
                            // 10^P. Example: P=3 accepts widths from 0.001 to 1000, so 0.0005 and
                            // 5000 are both rejected.
                            double mindelta = Math.Pow(10, Parent.Manager.Precision * -1);
                            double maxdelta = Math.Pow(10, Parent.Manager.Precision);
                            double tempmin = (double)min;
                            double tempmax = (double)max;

                            if ((Math.Abs(tempmax - tempmin) < mindelta) ||
                                (Math.Abs(tempmax - tempmin) > maxdelta))
                                return false;
                            else
                                return true;
                    }
                    
                }	
			}
			catch (Exception ex)
			{
				string s = this.ToString() + ".CheckPrecision";
                ErrorReport.Report(ex, s);
                // Any failure counts as not representable, so the caller leaves the scale
                // unchanged.
                return false;
            }	
		}

        #endregion

        private void InputWizard_MouseHover(object sender, EventArgs e)
        {
            // Hovering over the control or either box gives focus to the control.
            this.Focus();
        }

        private void numericTextBox1_MouseHover(object sender, EventArgs e)
        {
            this.Focus();
        }

        private void textBox1_MouseHover(object sender, EventArgs e)
        {
            this.Focus();
        }
    }
}
