/*
 * A confirmation prompt: the caller sets Question and Filenames, shows the form modally and acts
 * on DialogResult.OK or Cancel. Enter means OK and Escape means Cancel. The list allows no
 * selection because it only shows what will be removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Asks whether to remove an emulator together with the programs that rely on it. OK removes
    /// them all; Cancel keeps everything.
    /// </summary>
    public class RemoveEmulatorDialog : Form
    {
        private IContainer components = null;
        private Label lblQuestion;
        private ListBox lstFilenames;
        private Button btnOK;
        private Button btnCancel;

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
            this.lblQuestion = new Label();
            this.lstFilenames = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblQuestion
            // 
            this.lblQuestion.Location = new Point(12, 12);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new Size(360, 32);
            this.lblQuestion.TabIndex = 0;
            // 
            // lstFilenames
            // 
            this.lstFilenames.Location = new Point(15, 50);
            this.lstFilenames.Name = "lstFilenames";
            this.lstFilenames.SelectionMode = SelectionMode.None;
            this.lstFilenames.Size = new Size(357, 121);
            this.lstFilenames.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(216, 182);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 28);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 182);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 28);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // RemoveEmulatorDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 222);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lstFilenames);
            this.Controls.Add(this.lblQuestion);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoveEmulatorDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Remove Emulator";
            this.ResumeLayout(false);
        }

        public RemoveEmulatorDialog()
        {
            InitializeComponent();
        }

        public string Question
        {
            set { lblQuestion.Text = value; }
        }

        /// <summary>
        /// The programs that will be removed with the emulator.
        /// </summary>
        public List<string> Filenames
        {
            set
            {
                // Clearing first means each assignment replaces the list, and an empty list leaves
                // the box blank.
                lstFilenames.Items.Clear();
                // A null list throws here when the foreach starts, after the box has already been
                // cleared.
                foreach (string filename in value)
                {
                    lstFilenames.Items.Add(filename);
                }
            }
        }
    }
}
