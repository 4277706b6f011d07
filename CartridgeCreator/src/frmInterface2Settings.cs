/*
 * A small modal editor for three integer delays. The caller constructs it with the default values,
 * sets the current values through the properties, shows it and reads them back. OK is both the
 * accept and the cancel button, so Enter, Escape and OK all close with DialogResult.OK and there
 * is no discard path. The defaults are stored only to feed the Defaults button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Edits the three Interface 2 delays. The caller reads the values back however the dialog
    /// closes. Defaults puts back the values given to the constructor.
    /// </summary>
    public class frmInterface2Settings : Form
    {
        private IContainer components = null;
        private Label lblByteDelay;
        private Label lblHeaderDelay;
        private Label lblBlockDelay;
        private NumericUpDown nudByteDelay;
        private NumericUpDown nudHeaderDelay;
        private NumericUpDown nudBlockDelay;
        private Button btnDefaults;
        private Button btnOK;

        /// <summary>
        /// These are the constructor's values, kept so that Defaults can restore them after any
        /// edits.
        /// </summary>
        private int m_byteDefault;
        private int m_headerDefault;
        private int m_blockDefault;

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
            this.lblByteDelay = new Label();
            this.lblHeaderDelay = new Label();
            this.lblBlockDelay = new Label();
            this.nudByteDelay = new NumericUpDown();
            this.nudHeaderDelay = new NumericUpDown();
            this.nudBlockDelay = new NumericUpDown();
            this.btnDefaults = new Button();
            this.btnOK = new Button();
            ((ISupportInitialize)(this.nudByteDelay)).BeginInit();
            ((ISupportInitialize)(this.nudHeaderDelay)).BeginInit();
            ((ISupportInitialize)(this.nudBlockDelay)).BeginInit();
            this.SuspendLayout();
            // 
            // lblByteDelay
            // 
            this.lblByteDelay.AutoSize = true;
            this.lblByteDelay.Location = new Point(12, 16);
            this.lblByteDelay.Name = "lblByteDelay";
            this.lblByteDelay.Size = new Size(61, 13);
            this.lblByteDelay.TabIndex = 0;
            this.lblByteDelay.Text = "Byte Delay:";
            // 
            // nudByteDelay
            // 
            this.nudByteDelay.Location = new Point(100, 14);
            this.nudByteDelay.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.nudByteDelay.Name = "nudByteDelay";
            this.nudByteDelay.Size = new Size(80, 20);
            this.nudByteDelay.TabIndex = 1;
            // 
            // lblHeaderDelay
            // 
            this.lblHeaderDelay.AutoSize = true;
            this.lblHeaderDelay.Location = new Point(12, 44);
            this.lblHeaderDelay.Name = "lblHeaderDelay";
            this.lblHeaderDelay.Size = new Size(75, 13);
            this.lblHeaderDelay.TabIndex = 2;
            this.lblHeaderDelay.Text = "Header Delay:";
            // 
            // nudHeaderDelay
            // 
            this.nudHeaderDelay.Location = new Point(100, 42);
            this.nudHeaderDelay.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.nudHeaderDelay.Name = "nudHeaderDelay";
            this.nudHeaderDelay.Size = new Size(80, 20);
            this.nudHeaderDelay.TabIndex = 3;
            // 
            // lblBlockDelay
            // 
            this.lblBlockDelay.AutoSize = true;
            this.lblBlockDelay.Location = new Point(12, 72);
            this.lblBlockDelay.Name = "lblBlockDelay";
            this.lblBlockDelay.Size = new Size(67, 13);
            this.lblBlockDelay.TabIndex = 4;
            this.lblBlockDelay.Text = "Block Delay:";
            // 
            // nudBlockDelay
            // 
            this.nudBlockDelay.Location = new Point(100, 70);
            this.nudBlockDelay.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.nudBlockDelay.Name = "nudBlockDelay";
            this.nudBlockDelay.Size = new Size(80, 20);
            this.nudBlockDelay.TabIndex = 5;
            // 
            // btnDefaults
            // 
            this.btnDefaults.Location = new Point(15, 104);
            this.btnDefaults.Name = "btnDefaults";
            this.btnDefaults.Size = new Size(75, 28);
            this.btnDefaults.TabIndex = 6;
            this.btnDefaults.Text = "Defaults";
            this.btnDefaults.UseVisualStyleBackColor = true;
            this.btnDefaults.Click += new EventHandler(this.btnDefaults_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(105, 104);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 28);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // frmInterface2Settings
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(194, 144);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnDefaults);
            this.Controls.Add(this.nudBlockDelay);
            this.Controls.Add(this.lblBlockDelay);
            this.Controls.Add(this.nudHeaderDelay);
            this.Controls.Add(this.lblHeaderDelay);
            this.Controls.Add(this.nudByteDelay);
            this.Controls.Add(this.lblByteDelay);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInterface2Settings";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Interface 2 Settings";
            ((ISupportInitialize)(this.nudByteDelay)).EndInit();
            ((ISupportInitialize)(this.nudHeaderDelay)).EndInit();
            ((ISupportInitialize)(this.nudBlockDelay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmInterface2Settings(int byteDefault, int headerDefault, int blockDefault)
        {
            InitializeComponent();

            m_byteDefault = byteDefault;
            m_headerDefault = headerDefault;
            m_blockDefault = blockDefault;
        }

        public int ByteDelay
        {
            // The cast cannot lose a fraction, because DecimalPlaces is left at 0 and the value is
            // always whole.
            get { return (int)nudByteDelay.Value; }
            // NumericUpDown throws ArgumentOutOfRangeException for values outside 0 to 99999. Both
            // the caller's delays and the constructor's defaults, when Defaults writes them back,
            // must therefore lie in that range.
            set { nudByteDelay.Value = value; }
        }

        public int HeaderDelay
        {
            get { return (int)nudHeaderDelay.Value; }
            set { nudHeaderDelay.Value = value; }
        }

        public int BlockDelay
        {
            get { return (int)nudBlockDelay.Value; }
            set { nudBlockDelay.Value = value; }
        }

        private void btnDefaults_Click(object sender, EventArgs e)
        {
            // These go through the properties, so the same range rule applies as for values set by
            // the caller.
            ByteDelay = m_byteDefault;
            HeaderDelay = m_headerDefault;
            BlockDelay = m_blockDefault;
        }
    }
}
