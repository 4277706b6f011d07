/*
 * Sends cartridge bank data to a device over a serial port while showing a modal progress dialog.
 * Load opens the port and starts a background thread. That thread splits the data into populated
 * blocks, builds each block's bytes and writes them in chunks paced by the CTS line, posting
 * progress to the UI thread through BeginInvoke. Cancel sets a volatile flag that the thread
 * polls, and then waits for the thread's terminated flag before closing. The setters must be
 * called before the form is shown, and Status is read after it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;

namespace CartridgeCreator.ZX81_ZXC4
{
    public class frmSerialTx : Form
    {
        /// <summary>
        /// STATUS_RETRY_BLOCK only passes between UploadBytes and UploadBlock; the Status property
        /// ends as OK, PORT_OPEN_ERROR or CANCELLED.
        /// </summary>
        public enum StatusT { STATUS_OK, STATUS_PORT_OPEN_ERROR, STATUS_CANCELLED, STATUS_RETRY_BLOCK };

        private IContainer components;
        private Button btnCancel;
        private Label label2;
        private System.IO.Ports.SerialPort comPort;
        private Label lblBlock;
        private Label label3;
        private Label lblByte;
        private ProgressBar pgbBlocks;
        private ProgressBar pgbBlock;
        private Label label1;
        private Label label4;
        private Label label5;
        private Label lblBank;
        private Label lblStartAddress;
        private Label lblLength;
        private Label lblFrameLength;
        private Label label7;

        private byte[,] m_promData;
        private Thread m_txThread;
        /// <summary>
        /// These volatile flags are shared between the UI thread and the send thread; each is
        /// written by one side and polled by the other.
        /// </summary>
        private volatile bool m_requestTerminate;
        private volatile bool m_terminated;
        /// <summary>
        /// Holds the 1-based position of the byte being sent, which UpdateUI reads to draw the
        /// per-block progress.
        /// </summary>
        private volatile uint m_bytePos;
        private volatile bool m_retryBlock;
        private bool m_forceSingleByteWrites;
        StatusT m_status;
        private List<ZXC4CartridgeCreator.Block> m_blocks;
        /// <summary>
        /// The send thread writes this field and the UI thread reads it in DisplayBlockDetails and
        /// UpdateUI, so it must be set before those calls are posted.
        /// </summary>
        private ZXC4CartridgeCreator.Block m_block;

        public frmSerialTx()
        {
            InitializeComponent();
            m_terminated = false;
            m_status = StatusT.STATUS_OK;
            m_retryBlock = false;
            m_forceSingleByteWrites = false;
            m_promData = null;
            m_requestTerminate = false;
            m_blocks = null;
            m_bytePos = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The serial port defaults are 57600 baud, RTS/CTS handshake, two stop bits and a 1000 ms
        /// write timeout, so a stalled Write throws TimeoutException, which UploadBytes retries.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSerialTx));
            this.btnCancel = new Button();
            this.label2 = new Label();
            this.comPort = new System.IO.Ports.SerialPort(this.components);
            this.lblBlock = new Label();
            this.label3 = new Label();
            this.lblByte = new Label();
            this.pgbBlocks = new ProgressBar();
            this.pgbBlock = new ProgressBar();
            this.label1 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.lblBank = new Label();
            this.lblStartAddress = new Label();
            this.lblLength = new Label();
            this.lblFrameLength = new Label();
            this.label7 = new Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(50, 168);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(63, 28);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(10, 9);
            this.label2.Name = "label2";
            this.label2.Size = new Size(37, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Block:";
            // 
            // comPort
            // 
            this.comPort.BaudRate = 57600;
            this.comPort.Handshake = Handshake.RequestToSend;
            this.comPort.StopBits = StopBits.Two;
            this.comPort.WriteTimeout = 1000;
            // 
            // lblBlock
            // 
            this.lblBlock.AutoSize = true;
            this.lblBlock.Location = new Point(48, 9);
            this.lblBlock.Name = "lblBlock";
            this.lblBlock.Size = new Size(13, 13);
            this.lblBlock.TabIndex = 4;
            this.lblBlock.Text = "1";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(10, 48);
            this.label3.Name = "label3";
            this.label3.Size = new Size(31, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Byte:";
            // 
            // lblByte
            // 
            this.lblByte.AutoSize = true;
            this.lblByte.Location = new Point(48, 48);
            this.lblByte.Name = "lblByte";
            this.lblByte.Size = new Size(13, 13);
            this.lblByte.TabIndex = 6;
            this.lblByte.Text = "0";
            // 
            // pgbBlocks
            // 
            this.pgbBlocks.Location = new Point(13, 26);
            this.pgbBlocks.Name = "pgbBlocks";
            this.pgbBlocks.Size = new Size(138, 13);
            this.pgbBlocks.Style = ProgressBarStyle.Continuous;
            this.pgbBlocks.TabIndex = 9;
            // 
            // pgbBlock
            // 
            this.pgbBlock.Location = new Point(13, 64);
            this.pgbBlock.Name = "pgbBlock";
            this.pgbBlock.Size = new Size(138, 12);
            this.pgbBlock.Style = ProgressBarStyle.Continuous;
            this.pgbBlock.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(10, 108);
            this.label1.Name = "label1";
            this.label1.Size = new Size(35, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Bank:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(10, 126);
            this.label4.Name = "label4";
            this.label4.Size = new Size(73, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Start Address:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(10, 143);
            this.label5.Name = "label5";
            this.label5.Size = new Size(73, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Block Length:";
            // 
            // lblBank
            // 
            this.lblBank.AutoSize = true;
            this.lblBank.Location = new Point(89, 108);
            this.lblBank.Name = "lblBank";
            this.lblBank.Size = new Size(13, 13);
            this.lblBank.TabIndex = 14;
            this.lblBank.Text = "0";
            // 
            // lblStartAddress
            // 
            this.lblStartAddress.AutoSize = true;
            this.lblStartAddress.Location = new Point(89, 126);
            this.lblStartAddress.Name = "lblStartAddress";
            this.lblStartAddress.Size = new Size(13, 13);
            this.lblStartAddress.TabIndex = 15;
            this.lblStartAddress.Text = "0";
            // 
            // lblLength
            // 
            this.lblLength.AutoSize = true;
            this.lblLength.Location = new Point(89, 143);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new Size(13, 13);
            this.lblLength.TabIndex = 16;
            this.lblLength.Text = "0";
            // 
            // lblFrameLength
            // 
            this.lblFrameLength.AutoSize = true;
            this.lblFrameLength.Location = new Point(89, 90);
            this.lblFrameLength.Name = "lblFrameLength";
            this.lblFrameLength.Size = new Size(13, 13);
            this.lblFrameLength.TabIndex = 19;
            this.lblFrameLength.Text = "0";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(10, 90);
            this.label7.Name = "label7";
            this.label7.Size = new Size(75, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "Frame Length:";
            // 
            // frmSerialTx
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(162, 208);
            this.ControlBox = false;
            this.Controls.Add(this.lblFrameLength);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblLength);
            this.Controls.Add(this.lblStartAddress);
            this.Controls.Add(this.lblBank);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pgbBlock);
            this.Controls.Add(this.pgbBlocks);
            this.Controls.Add(this.lblByte);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblBlock);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSerialTx";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ZX ROM Cartridge Creator";
            this.Load += new EventHandler(this.frmSerialTx_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The flag is checked only between write attempts and inside the CTS wait loops, so this
        /// spin can last until the current Write returns or times out. Meanwhile the UI thread is
        /// blocked, and posted updates queue up until it is free.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            btnCancel.Enabled = false;
            m_requestTerminate = true;
            while (!m_terminated)
                Thread.Sleep(0);
            Close();
        }

        public string SerialPort
        {
            set { comPort.PortName = value; }
        }

        /// <summary>
        /// Setting the baud rate also puts stop bits back to two, matching the designer default.
        /// </summary>
        public int BaudRate
        {
            set
            {
                comPort.BaudRate = value;
                comPort.StopBits = StopBits.Two;
            }
        }

        public byte[,] BankData
        {
            set { m_promData = value; }
        }

        public bool ForceSingleByteWrites
        {
            set { m_forceSingleByteWrites = value; }
        }

        public StatusT Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// If opening fails, no thread is started, so m_terminated never becomes true and the
        /// status records the port error.
        /// </summary>
        private void frmSerialTx_Load(object sender, EventArgs e)
        {
            try
            {
                comPort.Open();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Send Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                m_status = StatusT.STATUS_PORT_OPEN_ERROR;
                Close();
                return;
            }

            m_txThread = new Thread(new ThreadStart(TxThread));
            m_txThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It finds the populated blocks, uploads each in turn, closes
        /// the port and then posts a final UpdateUI, which closes the form.
        /// </summary>
        private void TxThread()
        {
            comPort.DiscardOutBuffer();
            ZXC4CartridgeCreator.DeterminePopulatedBlocks(m_promData, ref m_blocks);

            try
            {
                // Only a cancel stops the loop early, because a retry request is absorbed inside
                // UploadBlock.
                foreach (var block in m_blocks)
                {
                    StatusT status = UploadBlock(block);
                    if (status == StatusT.STATUS_CANCELLED)
                    {
                        m_status = status;
                        break;
                    }
                }
            }
            catch (System.IO.IOException error)
            {
                // The port failed part way (the adapter unplugged, say): the send ends with the
                // port's message, as a port that cannot be opened does, and the form closes once
                // the message is answered.
                m_status = StatusT.STATUS_PORT_OPEN_ERROR;
                BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(error.Message, "Send Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Close();
                }));
            }

            // m_terminated is set only after the port is closed, which releases the spin in
            // btnCancel_Click.
            comPort.Close();
            m_terminated = true;

            // On normal completion the finished progress stays visible for one second before
            // UpdateUI sees m_terminated and closes the form.
            if (!m_requestTerminate)
                Thread.Sleep(1000);

            // Any exception is swallowed because, after a cancel, the form may already be closed
            // and BeginInvoke can then throw.
            try { BeginInvoke(new UpdateDelegate(UpdateUI)); }
            catch { }
        }

        delegate void UpdateDelegate();

        /// <summary>
        /// Runs on the UI thread for each block (or retry). For example, block number 2 in a list
        /// of 5 shows "3 of 5" and sets the block bar to 3. The byte bar's maximum is the block
        /// length plus the header length.
        /// </summary>
        private void DisplayBlockDetails()
        {
            lblBlock.Text = (m_block.number + 1).ToString() + " of " + m_blocks.Count.ToString();
            pgbBlocks.Minimum = 0;
            pgbBlocks.Maximum = m_blocks.Count;
            pgbBlocks.Value = m_block.number + 1;
            pgbBlocks.Refresh();

            int n = m_block.length + ZXC4CartridgeCreator.HEADER_LENGTH;
            lblByte.Text = "0" + " of " + n.ToString();
            pgbBlock.Minimum = 0;
            pgbBlock.Maximum = n;
            pgbBlock.Value = 0;
            pgbBlock.Refresh();

            lblFrameLength.Text = 12.ToString();
            lblBank.Text = m_block.bank.ToString();
            lblStartAddress.Text = m_block.startAddress.ToString();
            lblLength.Text = m_block.length.ToString();
        }

        /// <summary>
        /// Does nothing after a cancel, closes the form once the thread has finished, and otherwise
        /// redraws the byte counter.
        /// </summary>
        private void UpdateUI()
        {
            if (m_requestTerminate)
                return;
            if (m_terminated)
            {
                Close();
                return;
            }
            int n = m_block.length + ZXC4CartridgeCreator.HEADER_LENGTH;
            lblByte.Text = m_bytePos.ToString() + " of " + n.ToString();
            pgbBlock.Value = (int)m_bytePos;
            pgbBlock.Refresh();
        }

        /// <summary>
        /// Builds the block's bytes once, then resends all of them from the start for as long as
        /// UploadBytes asks for a retry.
        /// </summary>
        private StatusT UploadBlock(ZXC4CartridgeCreator.Block block)
        {
            m_block = block;

            byte[] blockBytes;
            ZXC4CartridgeCreator.CreateProgrammingBlockBytes(block, m_blocks, m_promData, out blockBytes);

            StatusT status;
            do
            {
                status = UploadBytes(blockBytes, (uint)blockBytes.GetLength(0));
            } while (status == StatusT.STATUS_RETRY_BLOCK);

            return status;
        }

        /// <summary>
        /// Chunk sizes are 1 byte, then 9, then 137 at a time, or 1 byte throughout when
        /// single-byte writes are forced. For example, 300 bytes go out as 1 (0→1), 9 (1→10), 137
        /// (10→147), 137 (147→284) and then 16 (284→300).
        /// </summary>
        private StatusT UploadBytes(byte[] bytes, uint count)
        {
            bool retryByte = false;
            m_bytePos = 0;
            comPort.DiscardOutBuffer();

            BeginInvoke(new UpdateDelegate(DisplayBlockDetails));

            Thread.Sleep(200);

            int pos = 0;
            int perUploadCount = 0;
            int bytesPerBitBang = 137;
            while (pos < count)
            {
                m_bytePos = (uint)(pos + 1);

                if (pos == 0 || m_forceSingleByteWrites)
                    perUploadCount = 1;
                else if (pos == 1)
                    perUploadCount = 9;
                else
                    perUploadCount = 137;

                // With the default chunking, the chunk starts at 10, 147, 284 and so on all give a
                // remainder of 10, so the UI is refreshed once per 137-byte chunk.
                if (pos % bytesPerBitBang == 10) // update UI every 137 bytes with some initial first position updates
                    BeginInvoke(new UpdateDelegate(UpdateUI));

                int bytesRemaining = (int)count - pos;
                int uploadCount = bytesRemaining >= perUploadCount ? perUploadCount : bytesRemaining;

                do
                {
                    retryByte = true;
                    // A write starts only when the driver buffer is empty and CTS is asserted;
                    // otherwise the loop spins and checks again.
                    if (comPort.BytesToWrite == 0 && comPort.CtsHolding)
                    {
                        try
                        {
                            comPort.Write(bytes, pos, uploadCount);
                            pos += uploadCount;

                            // After the first byte and after the tenth, this waits for CTS to drop
                            // and the buffer to drain, then for CTS to return, so the next write
                            // starts with the device ready.
                            if (pos == 1 || pos == 10)
                            {
                                BeginInvoke(new UpdateDelegate(UpdateUI));
                                // wait here until byte has been transmitted & Arduino has enough time for pause between byte

                                while (comPort.CtsHolding || (comPort.BytesToWrite > 0)) // wait for Arduino to bit-bang the byte
                                {
                                    Thread.Sleep(0);
                                    if (m_requestTerminate)
                                        break;
                                }
                                while (!comPort.CtsHolding) // wait for headroom to do a fast write before returning
                                {
                                    Thread.Sleep(0);
                                    if (m_requestTerminate)
                                        break;
                                }
                            }

                            retryByte = false;
                        }
                        catch (TimeoutException)
                        {
                            // pos has not advanced when Write throws, so the same chunk is tried
                            // again.
                            retryByte = true;
                        }
                    }
                } while (retryByte && !m_requestTerminate && !m_retryBlock);

                if (m_requestTerminate)
                    return StatusT.STATUS_CANCELLED;
                if (m_retryBlock)
                {
                    comPort.DiscardOutBuffer();
                    return StatusT.STATUS_RETRY_BLOCK;
                }
            }

            // The counter is forced to the full count so the final redraw shows the bar as
            // complete, and the 400 ms pause leaves it visible before the next block.
            m_bytePos = count;
            BeginInvoke(new UpdateDelegate(UpdateUI));
            Thread.Sleep(400);

            return StatusT.STATUS_OK;
        }
    }
}
