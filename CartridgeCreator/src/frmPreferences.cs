/*
 * A single-checkbox preferences dialog: the caller sets AppendSetting before showing it and reads
 * it afterwards. OK is both the accept and the cancel button, so every way of closing returns
 * DialogResult.OK and keeps whatever the box shows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Program preferences. The caller reads the setting back however the dialog closes.
    /// </summary>
    public class frmPreferences : Form
    {
        private IContainer components = null;
        private CheckBox chkAppend;
        private Button btnOK;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chkAppend = new CheckBox();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // chkAppend
            // 
            this.chkAppend.AutoSize = true;
            this.chkAppend.Location = new Point(15, 16);
            this.chkAppend.Name = "chkAppend";
            this.chkAppend.Size = new Size(300, 17);
            this.chkAppend.TabIndex = 0;
            this.chkAppend.Text = "Append the computer and cartridge to saved file names";
            this.chkAppend.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(247, 46);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 28);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // frmPreferences
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(334, 86);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkAppend);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPreferences";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Preferences";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmPreferences()
        {
            // The box starts unchecked until the caller sets AppendSetting.
            InitializeComponent();
        }

        /// <summary>
        /// When set, saved file names get the computer and cartridge appended, e.g.
        /// "game (Spectrum-ZXC4).bin" (see FileNameHelper).
        /// </summary>
        public bool AppendSetting
        {
            get { return chkAppend.Checked; }
            set { chkAppend.Checked = value; }
        }
    }
}
