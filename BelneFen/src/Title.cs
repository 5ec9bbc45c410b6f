/*
 * Shows a title label as a child control that the user can drag with the left mouse button inside
 * its owning PlotPad. The mouse-down position in the label is kept, and each move shifts the
 * control by the offset from it. Visibility changes are passed on to the owner's settings dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BelneFen {
    internal class Title : UserControl {
        #region Constructor/Destructor
        public Title() {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
        #endregion

        #region Private Methods
        private void InitializeComponent() {
            labeltitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labeltitle
            // 
            labeltitle.AutoSize = true;
            labeltitle.Dock = System.Windows.Forms.DockStyle.Fill;
            labeltitle.ForeColor = System.Drawing.Color.Black;
            labeltitle.Location = new System.Drawing.Point(0, 0);
            labeltitle.Name = "labeltitle";
            labeltitle.Size = new System.Drawing.Size(118, 13);
            labeltitle.TabIndex = 0;
            labeltitle.Text = "----------- TITLE --------------";
            labeltitle.VisibleChanged += new System.EventHandler(this.labeltitle_VisibleChanged);
            labeltitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labeltitle_MouseMove);
            labeltitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.labeltitle_MouseDown);
            // 
            // Title
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.labeltitle);
            this.DoubleBuffered = true;
            this.Name = "Title";
            this.Size = new System.Drawing.Size(118, 13);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Stores the grab point in label coordinates; MouseMove measures its drag offset from it.
        /// </summary>
        private void labeltitle_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            oldMousePositionX = e.X;
            oldMousePositionY = e.Y;
        }
        /// <summary>
        /// Example: at Location (10,20), grabbed at (5,5) and moved to (8,4), the new Location is
        /// (13,19). The move is skipped unless it keeps the title inside the owner, with 60 pixels
        /// kept free at the bottom.
        /// </summary>
        private void labeltitle_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (owner == null)
                return;
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                Point ptLoc = this.Location;
                int x = ptLoc.X + (e.X - oldMousePositionX);
                int y = ptLoc.Y + (e.Y - oldMousePositionY);
                System.Drawing.Point newPoint = new System.Drawing.Point(x, y);
                if ((x > 0) && (x < owner.Width - this.Width)
                 && (y > 0) && (y < owner.Height - 60)) // leave space for toolbar
                    this.Location = newPoint;
            }
        }
        /// <summary>
        /// Tells the owner when the title is shown or hidden; nothing is done while there is no
        /// owner.
        /// </summary>
        private void labeltitle_VisibleChanged(object sender, EventArgs e) {
            if (owner != null) {
                owner.UpdateSettingsDlg();
            }
        }
        #endregion

        #region Variables/Properties/Events
        public PlotPad Owner {
            get { return owner; }
            set { owner = value; }
        }
        /// <summary>
        /// Passes the text straight through to the inner label.
        /// </summary>
        public string Text {
            get { return labeltitle.Text; }
            set { labeltitle.Text = value; }
        }
        public Font TextFont {
            get { return labeltitle.Font; }
            set { labeltitle.Font = value; }
        }
        public Color TextColor {
            get { return labeltitle.ForeColor; }
            set { labeltitle.ForeColor = value; }
        }
        private System.ComponentModel.IContainer components = null;
        private Label labeltitle;
        private int oldMousePositionX;
        private int oldMousePositionY;
        private PlotPad owner;
        #endregion
    }
}
