/*
 * Runs UpdateLauncher.exe under mono with the stubs msiexec first on PATH, then inspects the
 * argument log msiexec writes. One test passes only one path and expects the usage text, with no
 * installer run. The other passes a package path and a shell script as the app. It checks the
 * logged installer arguments and that the script ran.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class UpdateLauncherTests
    {
        static string Launcher => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateLauncher.exe");
        /// <summary>
        /// Uses the same five-level climb from the build output to the stubs folder as the checker
        /// tests.
        /// </summary>
        static string StubDir => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/msiexec"));

        static string Run(string args, string msiLog)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Launcher + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["PATH"] = StubDir + ":" + Environment.GetEnvironmentVariable("PATH");
            psi.EnvironmentVariables["MSIEXEC_LOG"] = msiLog;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                // Output is drained before waiting, and the wait is capped at 20 s.
                Assert.True(p.WaitForExit(20000));
                return output;
            }
        }

        [Fact]
        public void WithoutBothPathsItPrintsItsUsageAndInstallsNothing()
        {
            // GetTempFileName creates the file, so it is deleted, leaving a path that exists only
            // if msiexec runs.
            string log = Path.GetTempFileName();
            File.Delete(log);
            string output = Run("only-one.msi", log);
            Assert.Contains("Usage: UpdaterLauncher <msiPath> <appPath>", output);
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void RunsTheInstallerWithThePackageThenRestartsTheApp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "msiexec.log");
            string started = Path.Combine(dir, "started");
            string app = Path.Combine(dir, "app.sh");
            // The app is a script that touches a marker, so its start can be seen from outside;
            // chmod lets it be executed directly.
            File.WriteAllText(app, "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x \"" + app + "\"").WaitForExit();

            // No package file is created; only the arguments passed to msiexec are checked.
            Run("\"" + Path.Combine(dir, "update 1.2.msi") + "\" \"" + app + "\"", log);

            Assert.Equal(new[] { "/i", Path.Combine(dir, "update 1.2.msi"), "/passive", "/norestart" }, File.ReadAllLines(log));
            // Polls up to 100 × 100 ms = 10 s for the restarted app's marker.
            for (int i = 0; i < 100 && !File.Exists(started); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }
    }
}
