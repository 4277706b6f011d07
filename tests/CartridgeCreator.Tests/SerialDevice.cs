using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CartridgeCreator.Tests
{
    /// <summary>
    /// Starts the stand-in for the cartridge programmer at the far end of the serial link
    /// (stubs/serial) on PortName, and stops it on Dispose. The test process must have been started
    /// with LD_PRELOAD naming stubs/serial/modemlines.so (tests/run.sh does this), or opening the
    /// port fails. Tests that use it share one port, so they must not run in parallel.
    /// </summary>
    internal sealed class SerialDevice : IDisposable
    {
        static string StubDir => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/serial"));

        public string PortName => "/dev/ttyUSB9";
        public string Dir => "/tmp/serial-stub";
        /// <summary>256 banks of 16K as received, 0xFF where nothing arrived.</summary>
        public string ImagePath => Path.Combine(Dir, "image.bin");
        /// <summary>One line per frame ("frame ok: block 0 of 2, ..."), and "summary: N frames ok, N bad" after each run.</summary>
        public string Log => File.ReadAllText(Path.Combine(Dir, "receiver.log"));

        public SerialDevice()
        {
            // modemlines.so reads the CTS level from this file.
            Environment.SetEnvironmentVariable("STUB_SERIAL_CTS", Path.Combine(Dir, "cts"));
            Assert.Equal(0, Run("start-device.sh", PortName + " " + Dir));
        }

        public void Dispose()
        {
            Run("stop-device.sh", Dir);
        }

        static int Run(string script, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("bash", Path.Combine(StubDir, script) + " " + args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
