using System;
using System.Windows.Forms;

namespace ScreenElf
{
    /// <summary>
    /// The options form. It shows the state of the SomeClass that opened it, and its controls do
    /// what the tray menu items do.
    /// </summary>
    public partial class frmMain : Form
    {
        private SomeClass sc;

        public frmMain(SomeClass sc)
        {
            InitializeComponent();
            this.sc = sc;
            lblCur.Text = System.IO.Path.GetFileName(sc.curr);
            btnRotate.Enabled = sc.miRot.Enabled;
            btnStop.Enabled = sc.miStop.Enabled;
            cbOS.Checked = sc.onlyElf;
            rbTile.Checked = sc.s == Style.Tiled;
            rbStr.Checked = sc.s == Style.Stretched;
            rbCen.Checked = sc.s == Style.Centered;
            cbAutosave.Checked = Properties.Settings.Default.Autosave;
        }

        private void btnRotate_Click(object sender, EventArgs e)
        {
            sc.startRot();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            sc.miStop_Click(sender, e);
        }

        private void cbOS_Click(object sender, EventArgs e)
        {
            // SomeClass sets cbOS.Checked to the mode it ends in.
            sc.miOnlyElf_Click(sender, e);
        }

        private void cbAutosave_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.Autosave = cbAutosave.Checked;
            if (cbAutosave.Checked)
            {
                sc.timAutoSave.Start();
            }
            else
            {
                sc.timAutoSave.Stop();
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
