/*
 * A modal prompt for one missing file: the caller sets Filename and SkipEnabled, shows the form,
 * then reads the dialog result and SearchSelectedFolderForOtherMissingFiles. Each button carries
 * its own DialogResult, so a click closes the form with that answer and no click handlers are
 * needed. Enter picks Browse and Escape picks Abort, because those are the accept and cancel
 * buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Asked when a file named in a compilation is missing. The answer is the dialog result:
    /// Retry to browse for the file, Ignore to skip it, No to skip it and every further missing
    /// file, and Abort to stop loading.
    /// </summary>
    public class FileNotFoundDialog : Form
    {
        /// <summary>
        /// Stays null because no designer components are created, so Dispose checks it before use.
        /// </summary>
        private IContainer components = null;
        private Label lblMessage;
        private TextBox tbxFilename;
        private CheckBox chkSearchFolder;
        private Button btnBrowse;
        private Button btnSkip;
        private Button btnSkipAll;
        private Button btnAbort;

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
            this.lblMessage = new Label();
            this.tbxFilename = new TextBox();
            this.chkSearchFolder = new CheckBox();
            this.btnBrowse = new Button();
            this.btnSkip = new Button();
            this.btnSkipAll = new Button();
            this.btnAbort = new Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(178, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "The following file could not be found:";
            // 
            // tbxFilename
            // 
            this.tbxFilename.Location = new Point(15, 32);
            this.tbxFilename.Name = "tbxFilename";
            this.tbxFilename.ReadOnly = true;
            this.tbxFilename.Size = new Size(390, 20);
            this.tbxFilename.TabIndex = 1;
            this.tbxFilename.TabStop = false;
            // 
            // chkSearchFolder
            // 
            this.chkSearchFolder.AutoSize = true;
            this.chkSearchFolder.Location = new Point(15, 62);
            this.chkSearchFolder.Name = "chkSearchFolder";
            this.chkSearchFolder.Size = new Size(276, 17);
            this.chkSearchFolder.TabIndex = 2;
            this.chkSearchFolder.Text = "Search the selected folder for other missing files";
            this.chkSearchFolder.UseVisualStyleBackColor = true;
            // 
            // btnBrowse
            // 
            this.btnBrowse.DialogResult = DialogResult.Retry;
            this.btnBrowse.Location = new Point(15, 92);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(90, 28);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            // 
            // btnSkip
            // 
            this.btnSkip.DialogResult = DialogResult.Ignore;
            this.btnSkip.Location = new Point(115, 92);
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.Size = new Size(90, 28);
            this.btnSkip.TabIndex = 4;
            this.btnSkip.Text = "Skip";
            this.btnSkip.UseVisualStyleBackColor = true;
            // 
            // btnSkipAll
            // 
            this.btnSkipAll.DialogResult = DialogResult.No;
            this.btnSkipAll.Location = new Point(215, 92);
            this.btnSkipAll.Name = "btnSkipAll";
            this.btnSkipAll.Size = new Size(90, 28);
            this.btnSkipAll.TabIndex = 5;
            this.btnSkipAll.Text = "Skip All";
            this.btnSkipAll.UseVisualStyleBackColor = true;
            // 
            // btnAbort
            // 
            this.btnAbort.DialogResult = DialogResult.Abort;
            this.btnAbort.Location = new Point(315, 92);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new Size(90, 28);
            this.btnAbort.TabIndex = 6;
            this.btnAbort.Text = "Abort";
            this.btnAbort.UseVisualStyleBackColor = true;
            // 
            // FileNotFoundDialog
            // 
            this.AcceptButton = this.btnBrowse;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnAbort;
            this.ClientSize = new Size(420, 132);
            // Without a close box the dialog can only end through one of its four answers.
            this.ControlBox = false;
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.btnSkipAll);
            this.Controls.Add(this.btnSkip);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.chkSearchFolder);
            this.Controls.Add(this.tbxFilename);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileNotFoundDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "File Not Found";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public FileNotFoundDialog()
        {
            InitializeComponent();
        }

        public string Filename
        {
            // Write-only. The box is read-only and out of the tab order, so the name is shown but
            // cannot be edited.
            set { tbxFilename.Text = value; }
        }

        /// <summary>
        /// When false, the file cannot be skipped: only Browse and Abort are offered.
        /// </summary>
        public bool SkipEnabled
        {
            set
            {
                // Disabling both skip buttons leaves Retry and Abort as the only results the
                // caller can get, since the close box is hidden too.
                btnSkip.Enabled = value;
                btnSkipAll.Enabled = value;
            }
        }

        /// <summary>
        /// The caller reads this after the dialog closes. When set, the folder the user browses
        /// to is also searched for the files still to be found.
        /// </summary>
        public bool SearchSelectedFolderForOtherMissingFiles
        {
            get { return chkSearchFolder.Checked; }
            set { chkSearchFolder.Checked = value; }
        }
    }
}
