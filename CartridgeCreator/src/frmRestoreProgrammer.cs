/*
 * A modal wrapper that builds a full cartridge image around one utility image and passes it to
 * ZXC4.frmSerialTx. The caller must set SerialPort, ProgrammerData and the cartridge type before
 * showing the form. Each press of Send lays the data out in banks and opens the send dialog, so
 * the send can be repeated. Close ends the form with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Sends the embedded Programmer utility image to a ZXC3 or ZXC4 cartridge through the send
    /// dialog, to restore a cartridge whose programmer has been lost.
    /// </summary>
    public class frmRestoreProgrammer : Form
    {
        /// <summary>
        /// 256 banks of 16384 bytes make a 4,194,304-byte image, and the whole array is passed to
        /// the send dialog.
        /// </summary>
        private const int NUMBER_OF_BANKS = 256;
        private const int BANK_SIZE = 16384;

        private IContainer components = null;
        private Label lblInstructions;
        private Button btnSend;
        private Button btnClose;

        private string m_serialPort;
        private byte[] m_programmerData;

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
            this.lblInstructions = new Label();
            this.btnSend = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblInstructions
            // 
            this.lblInstructions.Location = new Point(12, 12);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new Size(310, 60);
            this.lblInstructions.TabIndex = 0;
            // 
            // btnSend
            // 
            this.btnSend.Location = new Point(166, 82);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(75, 28);
            this.btnSend.TabIndex = 1;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(247, 82);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 28);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // frmRestoreProgrammer
            // 
            this.AcceptButton = this.btnSend;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(334, 122);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.lblInstructions);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRestoreProgrammer";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Restore Programmer";
            this.ResumeLayout(false);
        }

        public frmRestoreProgrammer()
        {
            InitializeComponent();

            // Stays empty until the caller sets SerialPort; the value is handed to the send dialog
            // as it is.
            m_serialPort = "";
            // Stays null until the caller sets ProgrammerData, and Send then throws on reading its
            // length.
            m_programmerData = null;
        }

        public string SerialPort
        {
            set { m_serialPort = value; }
        }

        /// <summary>
        /// The Programmer utility image, sent from the start of bank 0.
        /// </summary>
        public byte[] ProgrammerData
        {
            set { m_programmerData = value; }
        }

        /// <summary>
        /// Names the cartridge ("ZXC3" or "ZXC4") in the title and the instructions.
        /// </summary>
        public void SetCartridgeType(string cartridgeType)
        {
            Text = "Restore " + cartridgeType + " Programmer";
            lblInstructions.Text = "Press Send to write the Programmer utility to the " + cartridgeType + " cartridge.";
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Unused space is left as 0xFF, the value of erased flash, which the send dialog treats as empty.
            byte[,] bankData = new byte[NUMBER_OF_BANKS, BANK_SIZE];
            for (int bank = 0; bank < NUMBER_OF_BANKS; bank++)
            {
                for (int offset = 0; offset < BANK_SIZE; offset++)
                {
                    bankData[bank, offset] = 0xFF;
                }
            }

            // The image fills 16K banks in turn from bank 0.
            for (int i = 0; i < m_programmerData.Length; i++)
            {
                // Byte i goes to bank i / 16384 at offset i % 16384, so byte 20000 lands in bank 1
                // at offset 3616. Data longer than 4,194,304 bytes would index past bank 255 and
                // throw.
                bankData[i / BANK_SIZE, i % BANK_SIZE] = m_programmerData[i];
            }

            // A new send dialog is built on each click, with the baud rate fixed here rather than
            // taken from the caller.
            ZXC4.frmSerialTx submitForm = new ZXC4.frmSerialTx();
            submitForm.SerialPort = m_serialPort;
            submitForm.BaudRate = 57600;
            submitForm.BankData = bankData;
            submitForm.ForceSingleByteWrites = false;
            submitForm.ShowDialog();
        }
    }
}
