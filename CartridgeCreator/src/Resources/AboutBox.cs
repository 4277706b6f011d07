/*
 * A fixed-size modal box whose only changing content is the version line, filled from the running
 * assembly after the designer layout is built. OK is both the accept and the cancel button, so
 * Enter and Escape both close it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CartridgeCreator.Resources
{
    /// <summary>
    /// Shows the program's title, its version (the assembly version) and the large logo.
    /// </summary>
    public class AboutBox : Form
    {
        private IContainer components = null;
        private PictureBox pbxLogo;
        private Label lblTitle;
        private Label lblVersion;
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
            this.pbxLogo = new PictureBox();
            this.lblTitle = new Label();
            this.lblVersion = new Label();
            this.btnOK = new Button();
            ((ISupportInitialize)(this.pbxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbxLogo
            // 
            this.pbxLogo.Image = global::CartridgeCreator.Properties.Resources.LogoLarge;
            this.pbxLogo.Location = new Point(12, 12);
            this.pbxLogo.Name = "pbxLogo";
            this.pbxLogo.Size = new Size(128, 128);
            this.pbxLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.pbxLogo.TabIndex = 0;
            this.pbxLogo.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
            this.lblTitle.Location = new Point(152, 30);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(170, 16);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "ZX ROM Cartridge Creator";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new Point(153, 60);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(45, 13);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "Version";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(247, 112);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 28);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(334, 152);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pbxLogo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About ZX ROM Cartridge Creator";
            ((ISupportInitialize)(this.pbxLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public AboutBox()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which first puts the placeholder text
            // "Version" on the label.
            lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
