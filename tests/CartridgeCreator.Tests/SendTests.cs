using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CartridgeCreator.ZXC4;
using Xunit;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Send and Restore Programmer through the main window, to the stand-in for the cartridge
    /// programmer at the far end of the serial link.
    /// </summary>
    public class SendTests
    {
        /// <summary>
        /// The main window on a Spectrum board with a snapshot added (a plain one fills one bank,
        /// the other four) and the device's port chosen. The send dialog is left to close itself.
        /// </summary>
        static MainWindow Open(SerialDevice device, string pcb, bool plain = false)
        {
            var window = new MainWindow();
            window.Choose("Spectrum", pcb);
            window.Panel.LoadProgramFile(TestFiles.Write("send.sna", TestFiles.Sna48(plain)));
            window.Click("tsbComPort");
            window.Get<ToolStripComboBox>("tsbComPort").Text = device.PortName;
            window.Answers.Leave.Add(typeof(frmSerialTx));
            return window;
        }

        static List<string> Frames(SerialDevice device) => device.Log.Split('\n').Where(line => line.StartsWith("frame")).ToList();

        static byte[] Image(MainWindow window)
        {
            byte[,] banks = MainWindow.Get<PROM>(window.Panel, "m_prom").GetAllBankData;
            byte[] image = new byte[banks.Length];
            Buffer.BlockCopy(banks, 0, image, 0, image.Length);
            return image;
        }

        [Fact]
        public void SendsTheImageAsTheProgrammingFileFrames()
        {
            string prg = Path.Combine(TestFiles.Dir, "send.prg");
            using (var device = new SerialDevice())
            using (var window = Open(device, "ZXC4"))
            {
                window.Answers.Then(DialogResult.OK, prg);
                window.Click("createImageToolStripMenuItem");
                window.Click("tsbSend");

                // The device logs each frame as the .prg file holds it: 0xB5, length word, block
                // number and count words, bank, address word with the no-erase bit, data, checksum, 0x46.
                byte[] b = File.ReadAllBytes(prg);
                var frames = new List<string>();
                for (int i = 0; i < b.Length; i += b[i + 1] + b[i + 2] * 256 + 3)
                    frames.Add(string.Format("frame ok: block {0} of {1}, bank {2}, start 0x{3:X4}, length {4}{5}", b[i + 3] + b[i + 4] * 256,
                        b[i + 5] + b[i + 6] * 256, b[i + 7], b[i + 8] + (b[i + 9] & 0x7F) * 256, b[i + 1] + b[i + 2] * 256 - 9, (b[i + 9] & 0x80) == 0 ? ", erase" : ""));
                Assert.Equal(frames, Frames(device));
                Assert.Equal(Image(window), File.ReadAllBytes(device.ImagePath));
            }
        }

        [Fact]
        public void RestoreProgrammerSendsTheProgrammerImage()
        {
            using (var device = new SerialDevice())
            using (var window = Open(device, "ZXC4"))
            {
                window.Answers.Then(form => MainWindow.Get<Button>(form, "btnSend").PerformClick());
                window.Click("zxc4ToolStripMenuItem");

                byte[] programmer = Properties.Resources.ZXC4FlashProgrammer;
                Assert.Equal(programmer, File.ReadAllBytes(device.ImagePath).Take(programmer.Length).ToArray());
                Assert.Contains("summary", device.Log);
                Assert.DoesNotContain("frame bad", device.Log);
            }
        }

        /// <summary>
        /// Through the Interface 2 port there is no handshake: with CTS held low the image still
        /// goes out, single bytes paced by the Interface 2 settings' delays.
        /// </summary>
        [Fact]
        public void Interface2PortIsPacedByDelaysNotCts()
        {
            using (var device = new SerialDevice())
            using (var window = Open(device, "ZXC3", true))
            {
                Environment.SetEnvironmentVariable("STUB_SERIAL_CTS", Path.Combine(device.Dir, "no-cts"));
                window.Click("targetIF2PortToolStripMenuItem");
                window.Form.m_interface2ByteDelay = 0;
                window.Form.m_interface2HeaderDelay = 20;
                window.Form.m_interface2BlockDelay = 200;
                Stopwatch time = Stopwatch.StartNew();
                window.Click("tsbSend");

                int blocks = Frames(device).Count;
                Assert.Equal(Image(window), File.ReadAllBytes(device.ImagePath));
                Assert.Contains("summary: " + blocks + " frames ok, 0 bad", device.Log);
                // Each block: the dialog's own 600 ms, two header delays and the block delay.
                Assert.True(time.ElapsedMilliseconds >= blocks * (600 + 2 * 20 + 200), time.ElapsedMilliseconds + " ms");
            }
        }

        [Fact]
        public void CancelStopsTheTransfer()
        {
            using (var device = new SerialDevice())
            using (var window = Open(device, "ZXC4"))
            {
                frmSerialTx.StatusT status = frmSerialTx.StatusT.STATUS_OK;
                window.Answers.Leave.Clear();
                window.Answers.Then(form =>
                {
                    SpinWait.SpinUntil(() => device.Log.Contains("frame ok"), 10000);
                    MainWindow.Get<Button>(form, "btnCancel").PerformClick();
                    status = ((frmSerialTx)form).Status;
                });
                window.Click("tsbSend");

                Thread.Sleep(500);
                Assert.Single(Frames(device), line => line.StartsWith("frame ok"));
                Assert.DoesNotContain("summary", device.Log);
                Assert.Equal(frmSerialTx.StatusT.STATUS_CANCELLED, status);
            }
        }

        /// <summary>
        /// The link fails part way (the far end of the pty pair goes while CTS stays high): the
        /// send ends with the port's message instead of taking the program down.
        /// </summary>
        [Fact]
        public void PortFailingDuringTheSendGivesItsMessage()
        {
            using (var device = new SerialDevice())
            using (var window = Open(device, "ZXC4"))
            {
                bool closed = false;
                var cut = new Thread(() =>
                {
                    SpinWait.SpinUntil(() => device.Log.Contains("frame ok"), 10000);
                    Process.Start("kill", File.ReadAllText(Path.Combine(device.Dir, "socat.pid"))).WaitForExit();
                    Thread.Sleep(200);
                    File.WriteAllText(Path.Combine(device.Dir, "cts"), "1");
                    // A send dialog that never closes itself is closed for it, as a failure.
                    if (!SpinWait.SpinUntil(() => closed, 10000))
                        window.Form.BeginInvoke(new Action(() => window.Answers.Leave.Clear()));
                });
                cut.Start();
                window.Click("tsbSend");
                closed = true;
                cut.Join();

                Assert.Equal(new[] { "Input/output error" }, window.Answers.Texts);
            }
        }

        /// <summary>
        /// The chosen port has gone (the device stopped, its link removed) by the time Send opens it.
        /// </summary>
        [Fact]
        public void PortThatCannotBeOpenedGivesItsMessage()
        {
            using (var device = new SerialDevice())
            using (var window = Open(device, "ZXC4"))
            {
                device.Dispose();
                string message = Assert.ThrowsAny<Exception>(() => new SerialPort(device.PortName).Open()).Message;
                window.Click("tsbSend");

                Assert.Equal(new[] { message }, window.Answers.Texts);
            }
        }
    }
}
