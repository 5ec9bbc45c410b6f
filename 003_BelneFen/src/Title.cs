/*
 * Provides a draggable title for a PlotPad, built as a user control that holds one docked,
 * auto-sized label and exposes that label's text, font and color. Pressing the mouse on the label
 * records the cursor position as an anchor. Dragging with the left button then shifts the control
 * by the cursor's movement, but only while the new position stays inside the owner. Whenever the
 * label's visibility changes, the owner is asked to update its settings dialog. Dragging and that
 * update happen only after Owner is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelneFen
{
    class Title : UserControl
    {
        /// <summary>
        /// Cursor position inside the label at the last mouse-down, used as the drag anchor.
        /// </summary>
        private int oldMousePositionX, oldMousePositionY;

        private PlotPad owner;
        private IContainer components;
        private Label labeltitle;

        public PlotPad Owner
        {
            get
            {
                return this.owner;
            }
            set
            {
                this.owner = value;
            }
        }
        public string Text
        {
            get { return this.labeltitle.Text; }
            set { this.labeltitle.Text = value; }
        }
        public Font TextFont
        {
            get { return this.labeltitle.Font; }
            set { this.labeltitle.Font = value; }
        }
        public Color TextColor
        {
            get { return this.labeltitle.ForeColor; }
            set { this.labeltitle.ForeColor = value; }
        }

        /* Constructor/Destructor */
        #region 
        public Title() 
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /* Handlers user events */
        #region 
        private void labeltitle_MouseDown(object sender, MouseEventArgs e)
        {
            this.oldMousePositionX = e.X;
            this.oldMousePositionY = e.Y;
        }
        private void labeltitle_MouseMove(object sender, MouseEventArgs e)
        {
            if(owner == null) return;

            if (e.Button == MouseButtons.Left)
            {
                Point oldLocation = this.Location;
                // e.X is relative to the label, which moves with the control, so its offset from
                // the anchor is the drag step; anchor 10, cursor 14 and location 50 give newX 54.
                int newX = oldLocation.X + (e.X - this.oldMousePositionX);
                int newY = oldLocation.Y + (e.Y - this.oldMousePositionY);

                /* Keep the control inside the owner */
                Point newLocation = new Point(newX, newY);
                // A move that breaks either range is dropped rather than clamped; the strict
                // checks exclude 0, and the bottom limit keeps 60 pixels of the owner uncovered.
                if (newX > 0 && newX < owner.Width - this.Width)
                {
                    if (newY > 0 && newY < owner.Height - 2 * 30)
                    {
                        this.Location = newLocation;
                    }
                }
            }
        }
        #endregion

        /* Model-View update */
        #region 
        private void labeltitle_VisibleChanged(object sender, EventArgs e)
        {
            if(owner != null)
            {
                // Lets the owner refresh its settings dialog each time the label is shown or
                // hidden.
                owner.UpdateSettingsDlg();
            }
        }
        #endregion

        /* Designer layout */
        #region 
        private void InitializeComponent()
        {
            this.labeltitle = new Label();
            this.SuspendLayout();
            this.labeltitle.AutoSize = true;
            this.labeltitle.Dock = DockStyle.Fill;
            this.labeltitle.Location = new Point(0, 0);
            this.labeltitle.Name = "labeltitle";
            this.labeltitle.Size = new Size(118, 13);
            this.labeltitle.TabIndex = 0;
            this.labeltitle.Text = "----------- TITLE --------------";
            this.labeltitle.VisibleChanged += new EventHandler(this.labeltitle_VisibleChanged);
            this.labeltitle.MouseDown += new MouseEventHandler(this.labeltitle_MouseDown);
            this.labeltitle.MouseMove += new MouseEventHandler(this.labeltitle_MouseMove);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.labeltitle);
            this.DoubleBuffered = true;
            this.Name = "Title";
            this.Size = new Size(118, 13);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
