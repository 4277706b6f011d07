/*
 * Sends a cartridge image to a programmer over a serial port while a small dialog shows progress.
 * The caller sets the port, speed, bank data and pacing options through write-only properties,
 * then shows the form. Loading the form opens the port and starts a worker thread, so these
 * settings must be in place before then. The worker splits the bank data into populated blocks,
 * turns each block into a byte stream and writes it in frames, paced either by the CTS line or,
 * for the Interface 2 port, by fixed delays. The worker and the UI thread share volatile flags and
 * the current byte position: Cancel sets a request flag and waits for the worker's terminated
 * flag, and the worker posts progress and the final close back through BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

namespace CartridgeCreator.ZXC4
{
    public class frmSerialTx : Form
    {
        public enum StatusT
        {
            STATUS_OK,
            STATUS_PORT_OPEN_ERROR,
            STATUS_CANCELLED,
            STATUS_RETRY_BLOCK
        }

        delegate void UpdateDelegate();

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
        /// Set by Cancel on the UI thread. Pause, the frame write loop and both CTS waits check it,
        /// so a cancel takes effect within one frame.
        /// </summary>
        private volatile bool m_requestTerminate;
        /// <summary>
        /// Set by the worker only after the port is closed. Cancel spins on it, and UpdateUI closes
        /// the form when it sees it.
        /// </summary>
        private volatile bool m_terminated;
        /// <summary>
        /// Holds the 1-based position of the first byte of the frame being written, and is set to
        /// the full count once a block is done. UpdateUI reads it on the UI thread.
        /// </summary>
        private volatile uint m_bytePos;
        /// <summary>
        /// When set, UploadBytes drops the unsent output and returns STATUS_RETRY_BLOCK, and
        /// UploadBlock then resends the whole block from its first byte.
        /// </summary>
        private volatile bool m_retryBlock;
        /// <summary>
        /// Makes every frame one byte long instead of the 1, 9, then 137 byte pattern.
        /// </summary>
        private bool m_forceSingleByteWrites;
        /// <summary>
        /// The Interface 2 port has no handshake lines, so its transfers are paced by these delays
        /// (milliseconds) instead: after each byte, after each part of a frame's header, and after
        /// each block.
        /// </summary>
        private bool m_targetIF2Port;
        private int m_byteDelay;
        private int m_headerDelay;
        private int m_blockDelay;
        private StatusT m_status;
        private List<ZXC4CartridgeCreator.Block> m_blocks;
        /// <summary>
        /// The worker writes the current block here before posting DisplayBlockDetails and
        /// UpdateUI, which read it on the UI thread.
        /// </summary>
        private ZXC4CartridgeCreator.Block m_block;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The port defaults to 57600 baud, RTS/CTS handshaking, two stop bits and a one-second
        /// write timeout; a timeout makes UploadBytes retry the same frame. ControlBox is off, so
        /// during a send the form closes only through Cancel or through the worker.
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
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSerialTx";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ZX ROM Cartridge Creator";
            this.Load += new EventHandler(this.frmSerialTx_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmSerialTx()
        {
            // The delays and the Interface 2 flag keep their field defaults of zero and false
            // until the caller sets them.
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

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Disabling the button first stops a second click while the UI thread below waits for
            // the worker to close the port.
            btnCancel.Enabled = false;

            m_requestTerminate = true;
            // Blocks the UI thread until the worker has stopped, so the form never closes while
            // the worker is still writing. Any progress updates posted meanwhile return at once
            // because the request flag is set.
            while (!m_terminated)
                Thread.Sleep(0);
            Close();
        }

        public string SerialPort
        {
            set { comPort.PortName = value; }
        }

        public int BaudRate
        {
            set
            {
                comPort.BaudRate = value;
                // The stop bits are reset to two whenever the speed is set, matching the designer
                // default.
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

        public bool TargetIF2Port
        {
            set
            {
                m_targetIF2Port = value;
                // With handshaking off, UploadBytes writes without checking CTS and waits out the
                // delay properties after each write instead.
                comPort.Handshake = value ? Handshake.None : Handshake.RequestToSend;
            }
        }

        public int ByteDelay
        {
            set { m_byteDelay = value; }
        }

        public int HeaderDelay
        {
            set { m_headerDelay = value; }
        }

        public int BlockDelay
        {
            set { m_blockDelay = value; }
        }

        /// <summary>
        /// Waits for the given time, or less if the user cancels.
        /// </summary>
        private void Pause(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Sleeps in 1 ms steps rather than all at once, so a cancel cuts the wait short. A
            // delay of zero or less returns at once.
            while (DateTime.Now < end && !m_requestTerminate)
                Thread.Sleep(1);
        }

        public StatusT Status
        {
            get { return m_status; }
        }

        private void frmSerialTx_Load(object sender, EventArgs e)
        {
            try
            {
                comPort.Open();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message , "Send Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The worker is never started in this case, and the caller reads the failure
                // through Status.
                m_status = StatusT.STATUS_PORT_OPEN_ERROR;
                Close();
                return;
            }
            // The worker starts only after a successful open, because it writes to the port
            // straight away.
            m_txThread = new Thread(TxThread);
            m_txThread.Start();
        }

        private void TxThread()
        {
            comPort.DiscardOutBuffer();

            // Fills m_blocks from the bank data; DisplayBlockDetails reads its count for the block
            // counter.
            ZXC4CartridgeCreator.DeterminePopulatedBlocks(m_promData, ref m_blocks);

            StatusT status;
            try
            {
                foreach (ZXC4CartridgeCreator.Block block in m_blocks)
                {
                    status = UploadBlock(block);
                    if (status == StatusT.STATUS_CANCELLED)
                    {
                        m_status = status;
                        break;
                    }
                    // Runs after each block, including the last; the RTS/CTS path adds no delay
                    // between blocks.
                    if (m_targetIF2Port)
                        Pause(m_blockDelay);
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
                    MessageBox.Show(error.Message, "Send Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                }));
            }

            // The port is closed before m_terminated is set, so Cancel's wait also covers the
            // close.
            comPort.Close();
            m_terminated = true;

            // On a normal finish the final progress stays on screen for one second before the form
            // closes.
            if (!m_requestTerminate)
                Thread.Sleep(1000);

            try
            {
                // The posted UpdateUI sees m_terminated and closes the form. BeginInvoke throws
                // once the form's handle is gone, for example after Cancel has closed it, and that
                // error is swallowed here on the worker thread.
                BeginInvoke(new UpdateDelegate(UpdateUI));
            }
            catch
            { }
        }

        private void DisplayBlockDetails()
        {
            // Runs on the UI thread at the start of each attempt at a block. Block number 0 of 3
            // shows "1 of 3" and fills the block bar to 1 of 3.
            lblBlock.Text = (m_block.number + 1).ToString() + " of " + m_blocks.Count.ToString();

            pgbBlocks.Minimum = 0;
            pgbBlocks.Maximum = m_blocks.Count;
            pgbBlocks.Value = m_block.number + 1;
            pgbBlocks.Refresh();

            // The byte bar's maximum is the block length plus HEADER_LENGTH; UpdateUI later sets
            // its value from m_bytePos.
            int count = m_block.length + ZXC4CartridgeCreator.HEADER_LENGTH;

            lblByte.Text = "0 of " + count.ToString();

            pgbBlock.Minimum = 0;
            pgbBlock.Maximum = count;
            pgbBlock.Value = 0;
            pgbBlock.Refresh();

            lblFrameLength.Text = 12.ToString();
            lblBank.Text = m_block.bank.ToString();
            lblStartAddress.Text = m_block.startAddress.ToString();
            lblLength.Text = m_block.length.ToString();
        }

        private void UpdateUI()
        {
            // After a cancel request this does nothing, because Cancel closes the form itself.
            if (m_requestTerminate)
                return;

            if (m_terminated)
            {
                Close();
                return;
            }

            int count = m_block.length + ZXC4CartridgeCreator.HEADER_LENGTH;

            lblByte.Text = m_bytePos.ToString() + " of " + count.ToString();
            pgbBlock.Value = (int) m_bytePos;

            pgbBlock.Refresh();
        }

        private StatusT UploadBlock(ZXC4CartridgeCreator.Block block)
        {
            // Stored for the UI-thread methods before any progress for this block is posted.
            m_block = block;

            StatusT status;
            byte[] data;

            ZXC4CartridgeCreator.CreateProgrammingBlockBytes(block, m_blocks, m_promData, out data);

            // Each retry restarts the stream at byte 0. Only OK or CANCELLED leaves this loop.
            do
            {
                status = UploadBytes(data, (uint) data.GetLength(0));
            }
            while (status == StatusT.STATUS_RETRY_BLOCK);

            return status;
        }

        private StatusT UploadBytes(byte[] bytes, uint count)
        {
            bool writeTimeout = false;

            m_bytePos = 0;
            // Drops stale output and resets the position, then shows the block details and waits
            // 200 ms before the first write.
            comPort.DiscardOutBuffer();
            BeginInvoke(new UpdateDelegate(DisplayBlockDetails));
            Thread.Sleep(200);

            int bytePos = 0;
            int frameLength = 0;
            int largeFrameLength = 137;
            while (bytePos < (long) count)
            {
                m_bytePos = (uint) (bytePos + 1);

                // Frames start at byte positions 0, 1, 10, 147, 284 and so on. Forcing single-byte
                // writes makes every frame one byte long.
                if (bytePos == 0 || m_forceSingleByteWrites)
                    frameLength = 1;
                else if (bytePos == 1)
                    frameLength = 9;
                else
                    frameLength = 137;

                // This is true at positions 10, 147, 284 and so on, so the byte progress refreshes
                // once every 137 bytes whether or not the frames are single bytes.
                if ((bytePos % largeFrameLength) == 10)
                    BeginInvoke(new UpdateDelegate(UpdateUI));

                // The last frame is cut to what remains: with a count of 100, the frames are 1, 9
                // and 90 bytes.
                int length = ((int) count - bytePos) >= frameLength
                    ? frameLength
                    : ((int) count - bytePos);

                // Spins without sleeping until the output buffer is empty and, on the RTS/CTS
                // path, CTS is held. bytePos advances only after a successful Write, so a write
                // timeout sends the same frame again.
                do
                {
                    writeTimeout = true;
                    if (comPort.BytesToWrite == 0)
                    {
                        if (m_targetIF2Port || comPort.CtsHolding)
                        {
                            try
                            {
                                comPort.Write(bytes, bytePos, length);
                                bytePos += length;

                                // After the first byte (bytePos 1) and after byte 10, the
                                // programmer must drop CTS and raise it again before more is sent.
                                // This still happens when single-byte writes are forced. Through
                                // the Interface 2 port the delays stand in for the handshake.
                                if (m_targetIF2Port)
                                {
                                    Pause((bytePos == 1 || bytePos == 10) ? m_headerDelay : m_byteDelay);
                                }
                                else if (bytePos == 1 || bytePos == 10)
                                {
                                    BeginInvoke(new UpdateDelegate(UpdateUI));
                                    // Either CTS wait ends early on a cancel request, and the
                                    // check after the write loop then returns STATUS_CANCELLED.
                                    while (comPort.CtsHolding || (comPort.BytesToWrite > 0))
                                    {
                                        Thread.Sleep(0);
                                        if (m_requestTerminate)
                                            break;
                                    }

                                	while (!comPort.CtsHolding)
                                    {
                                        Thread.Sleep(0);
                                        if (m_requestTerminate)
                                            break;
                                    }
                                }

                                writeTimeout = false;
                            }
                            catch (TimeoutException)
                            {
                                writeTimeout = true;
                            }
                        }
                    }
                }
                while (writeTimeout && !m_requestTerminate && !m_retryBlock);

                // Checked after every frame, so a cancel takes effect between frames.
                if (m_requestTerminate)
                    return StatusT.STATUS_CANCELLED;

                if (m_retryBlock)
                {
                    comPort.DiscardOutBuffer();
                    return StatusT.STATUS_RETRY_BLOCK;
                }
            }

            // Forces the byte bar to full, then waits 400 ms before the next block or the end of
            // the send.
            m_bytePos = count;
            BeginInvoke(new UpdateDelegate(UpdateUI));
            Thread.Sleep(400);

            return StatusT.STATUS_OK;
        }
    }
}
