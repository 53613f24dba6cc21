namespace ScreenElf
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lblCur = new System.Windows.Forms.Label();
            this.btnRotate = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.cbOS = new System.Windows.Forms.CheckBox();
            this.gbStyle = new System.Windows.Forms.GroupBox();
            this.rbTile = new System.Windows.Forms.RadioButton();
            this.rbStr = new System.Windows.Forms.RadioButton();
            this.rbCen = new System.Windows.Forms.RadioButton();
            this.gbDesktop = new System.Windows.Forms.GroupBox();
            this.cbAutosave = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnRestore = new System.Windows.Forms.Button();
            this.gbStyle.SuspendLayout();
            this.gbDesktop.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Current image:";
            // 
            // lblCur
            // 
            this.lblCur.Location = new System.Drawing.Point(94, 15);
            this.lblCur.Name = "lblCur";
            this.lblCur.Size = new System.Drawing.Size(194, 13);
            this.lblCur.TabIndex = 1;
            // 
            // btnRotate
            // 
            this.btnRotate.Location = new System.Drawing.Point(12, 40);
            this.btnRotate.Name = "btnRotate";
            this.btnRotate.Size = new System.Drawing.Size(75, 23);
            this.btnRotate.TabIndex = 2;
            this.btnRotate.Text = "Rotate";
            this.btnRotate.UseVisualStyleBackColor = true;
            this.btnRotate.Click += new System.EventHandler(this.btnRotate_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(93, 40);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 3;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // cbOS
            // 
            this.cbOS.AutoSize = true;
            this.cbOS.Location = new System.Drawing.Point(12, 75);
            this.cbOS.Name = "cbOS";
            this.cbOS.Size = new System.Drawing.Size(64, 17);
            this.cbOS.TabIndex = 4;
            this.cbOS.Text = "Only Elf";
            this.cbOS.UseVisualStyleBackColor = true;
            this.cbOS.Click += new System.EventHandler(this.cbOS_Click);
            // 
            // gbStyle
            // 
            this.gbStyle.Controls.Add(this.rbTile);
            this.gbStyle.Controls.Add(this.rbStr);
            this.gbStyle.Controls.Add(this.rbCen);
            this.gbStyle.Enabled = false;
            this.gbStyle.Location = new System.Drawing.Point(12, 100);
            this.gbStyle.Name = "gbStyle";
            this.gbStyle.Size = new System.Drawing.Size(276, 50);
            this.gbStyle.TabIndex = 5;
            this.gbStyle.TabStop = false;
            this.gbStyle.Text = "Style";
            // 
            // rbTile
            // 
            this.rbTile.AutoSize = true;
            this.rbTile.Location = new System.Drawing.Point(10, 20);
            this.rbTile.Name = "rbTile";
            this.rbTile.Size = new System.Drawing.Size(50, 17);
            this.rbTile.TabIndex = 0;
            this.rbTile.Text = "Tiled";
            this.rbTile.UseVisualStyleBackColor = true;
            // 
            // rbStr
            // 
            this.rbStr.AutoSize = true;
            this.rbStr.Location = new System.Drawing.Point(90, 20);
            this.rbStr.Name = "rbStr";
            this.rbStr.Size = new System.Drawing.Size(71, 17);
            this.rbStr.TabIndex = 1;
            this.rbStr.Text = "Stretched";
            this.rbStr.UseVisualStyleBackColor = true;
            // 
            // rbCen
            // 
            this.rbCen.AutoSize = true;
            this.rbCen.Location = new System.Drawing.Point(180, 20);
            this.rbCen.Name = "rbCen";
            this.rbCen.Size = new System.Drawing.Size(68, 17);
            this.rbCen.TabIndex = 2;
            this.rbCen.Text = "Centered";
            this.rbCen.UseVisualStyleBackColor = true;
            // 
            // gbDesktop
            // 
            this.gbDesktop.Controls.Add(this.cbAutosave);
            this.gbDesktop.Controls.Add(this.btnSave);
            this.gbDesktop.Controls.Add(this.btnRestore);
            this.gbDesktop.Location = new System.Drawing.Point(12, 160);
            this.gbDesktop.Name = "gbDesktop";
            this.gbDesktop.Size = new System.Drawing.Size(276, 80);
            this.gbDesktop.TabIndex = 6;
            this.gbDesktop.TabStop = false;
            this.gbDesktop.Text = "Desktop icons";
            // 
            // cbAutosave
            // 
            this.cbAutosave.AutoSize = true;
            this.cbAutosave.Location = new System.Drawing.Point(10, 20);
            this.cbAutosave.Name = "cbAutosave";
            this.cbAutosave.Size = new System.Drawing.Size(126, 17);
            this.cbAutosave.TabIndex = 0;
            this.cbAutosave.Text = "Save every hour";
            this.cbAutosave.UseVisualStyleBackColor = true;
            this.cbAutosave.Click += new System.EventHandler(this.cbAutosave_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(10, 45);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.Location = new System.Drawing.Point(91, 45);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(75, 23);
            this.btnRestore.TabIndex = 2;
            this.btnRestore.Text = "Restore";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 252);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblCur);
            this.Controls.Add(this.btnRotate);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.cbOS);
            this.Controls.Add(this.gbStyle);
            this.Controls.Add(this.gbDesktop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ScreenElf Options";
            this.gbStyle.ResumeLayout(false);
            this.gbStyle.PerformLayout();
            this.gbDesktop.ResumeLayout(false);
            this.gbDesktop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        internal System.Windows.Forms.Label lblCur;
        internal System.Windows.Forms.Button btnRotate;
        internal System.Windows.Forms.Button btnStop;
        internal System.Windows.Forms.CheckBox cbOS;
        private System.Windows.Forms.GroupBox gbStyle;
        private System.Windows.Forms.RadioButton rbTile;
        internal System.Windows.Forms.RadioButton rbStr;
        private System.Windows.Forms.RadioButton rbCen;
        private System.Windows.Forms.GroupBox gbDesktop;
        private System.Windows.Forms.CheckBox cbAutosave;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnRestore;
    }
}
