using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelneFen
{
    /// <summary>
    /// The chart control: it hosts a PlotManager that paints on the control's surface, the
    /// draggable title, the axis-limit editor and a line for user messages.
    /// </summary>
    public class PlotPad : UserControl, IPlotPad
    {
        #region Variables
        private PlotManager manager = null;
        private Title title = null;
        private InputWizard wizard = null;
        private Label messagelabel = null;
        private Form settingsdlg = null;
        private PropertyGrid settingsgrid = null;
        private Font textfont = SystemFonts.DefaultFont;
        private Color textcolor = Color.Black;
        private Color controlcolor = SystemColors.Control;
        #endregion

        #region Constructor/Destructor
        public PlotPad()
        {
            this.BackColor = Color.White;
            this.Size = new Size(400, 300);

            // The manager draws on the control's own surface from its paint thread.
            manager = new PlotManager(this.CreateGraphics(), this.ClientRectangle, this);
            manager.ModifyPlotManagerEvent += new ModifyPlotManagerEventHandler(OnModifyPlotManager);
            this.Paint += new PaintEventHandler(manager.Paint);

            title = new Title();
            title.Owner = this;
            this.Controls.Add(title);
            title.Location = new Point((this.Width - title.Width) / 2, 5);

            messagelabel = new Label();
            messagelabel.AutoSize = true;
            messagelabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            messagelabel.Visible = false;
            this.Controls.Add(messagelabel);

            wizard = new InputWizard();
            wizard.Parent = this;
            this.Controls.Add(wizard);
            wizard.Hide();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (settingsdlg != null) settingsdlg.Dispose();
                if (manager != null) manager.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Properties
        public IPlotManager Manager
        {
            get { return manager; }
        }
        public string TitleText
        {
            get { return title.Text; }
            set { title.Text = value; }
        }
        public Font TextFont
        {
            get { return textfont; }
            set { textfont = value; }
        }
        public Color TextColor
        {
            get { return textcolor; }
            set { textcolor = value; }
        }
        public Color ControlColor
        {
            get { return controlcolor; }
            set { controlcolor = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows a message at the top right of the pad, above the drawing and clear of the axes.
        /// </summary>
        public void SendUserMessage(string message)
        {
            messagelabel.Text = message;
            messagelabel.Location = new Point(this.ClientSize.Width - messagelabel.PreferredWidth - 5, 5);
            messagelabel.Show();
            messagelabel.BringToFront();
        }
        /// <summary>
        /// Opens the settings dialog, a property grid on the manager.
        /// </summary>
        public void ShowSettingsDlg()
        {
            if ((settingsdlg == null) || settingsdlg.IsDisposed)
            {
                settingsdlg = new Form();
                settingsdlg.Text = manager.Name;
                settingsgrid = new PropertyGrid();
                settingsgrid.Dock = DockStyle.Fill;
                settingsgrid.SelectedObject = manager;
                settingsdlg.Controls.Add(settingsgrid);
            }
            settingsdlg.Show();
        }
        /// <summary>
        /// Keeps an open settings dialog in step with the pad; without one it does nothing.
        /// </summary>
        public void UpdateSettingsDlg()
        {
            if ((settingsdlg != null) && !settingsdlg.IsDisposed && settingsdlg.Visible)
                settingsgrid.Refresh();
        }
        #endregion

        #region Event handlers
        private void OnModifyPlotManager(object sender, EventArgs e)
        {
            if (manager.AutoRefresh) manager.Paint(this, e);
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            wizard.Activate(e);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if ((manager == null) || (this.ClientSize.Width <= 0) || (this.ClientSize.Height <= 0)) return;
            // A paint on the manager's thread holds this lock until it has left the old Graphics.
            lock (manager.GDI)
            {
                manager.UpdateDrawingRegion(this.CreateGraphics(), this.ClientRectangle);
            }
            manager.Refresh();
        }
        #endregion
    }
}
