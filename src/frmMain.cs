/*
 * Fills the options form's controls from a TrayApp's current state once, in the constructor, then
 * sends each button and checkbox click back to that app's own methods or timer, or to Desktop for
 * saving and restoring. The app reference passed in is kept for those clicks.
 */
using System;
using System.Windows.Forms;

namespace ScreenElf
{
    /// <summary>
    /// The options form. It shows the state of the TrayApp that opened it, and its controls do
    /// what the tray menu items do.
    /// </summary>
    public partial class frmMain : Form
    {
        private TrayApp app;

        public frmMain(TrayApp app)
        {
            InitializeComponent();
            this.app = app;
            // Only the file name is shown, so a curr of C:\pics\a.jpg shows as a.jpg.
            lblCur.Text = System.IO.Path.GetFileName(app.curr);
            btnRotate.Enabled = app.miRot.Enabled;
            btnStop.Enabled = app.miStop.Enabled;
            cbOS.Checked = app.onlyElf;
            // When app.s is one of the three Style values, exactly one of these radio buttons is
            // checked.
            rbTile.Checked = app.s == Style.Tiled;
            rbStr.Checked = app.s == Style.Stretched;
            rbCen.Checked = app.s == Style.Centered;
            cbAutosave.Checked = Properties.Settings.Default.Autosave;
        }

        private void btnRotate_Click(object sender, EventArgs e)
        {
            app.startRot();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            app.miStop_Click(sender, e);
        }

        private void cbOS_Click(object sender, EventArgs e)
        {
            // TrayApp sets cbOS.Checked to the mode it ends in.
            app.miOnlyElf_Click(sender, e);
        }

        private void cbAutosave_Click(object sender, EventArgs e)
        {
            // The checkbox's new state sets both the stored Autosave setting and whether the app's
            // autosave timer runs.
            Properties.Settings.Default.Autosave = cbAutosave.Checked;
            if (cbAutosave.Checked)
            {
                app.timAutoSave.Start();
            }
            else
            {
                app.timAutoSave.Stop();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Desktop.SaveDesktop();
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            Desktop.RestoreDesktop();
        }
    }
}
