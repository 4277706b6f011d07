/*
 * Runs UpdateChecker.PerformUpdateCheck end to end in a child mono process started from this same
 * test assembly. The child checks against a local HTTP site that a shell script serves from a
 * temporary folder. RunCheck starts that site and reads its port, then writes a settings file
 * naming it. It then starts the child with PATH, MSIEXEC_LOG and XDG_DATA_HOME all pointing into
 * the temporary folder. Main is the child's entry point: with an argument it performs the check,
 * and with none it only leaves a marker file. The tests compare the printed dialog texts and
 * result, the downloaded package, the recorded setting and the logged msiexec arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CartridgeCreator.Utilities;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class UpdateCheckerTests : IDisposable
    {
        /// <summary>
        /// Climbs five levels from the build output folder to reach the stubs directory, so this
        /// depends on the depth of the output layout.
        /// </summary>
        static string Stubs => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        /// <summary>
        /// The text of the one dialog expected when the site lists a package newer than the
        /// recorded one; the name comes from latest.txt.
        /// </summary>
        const string Prompt = "An update (update 1.1.msi) is available.\n\nDownload and install it now? The program will close.";

        readonly string m_dir = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
        readonly string m_userData;

        public UpdateCheckerTests()
        {
            // The child writes its settings file and the downloaded package into this folder, and
            // the first test reads both back from here.
            m_userData = Path.Combine(m_dir, "data", @"Brightforge\ZX ROM Cartridge Creator");
            Directory.CreateDirectory(m_userData);
            Directory.CreateDirectory(Path.Combine(m_dir, "site"));
            // The site lists update 1.1.msi as newest, and its content "package" is what the
            // download test compares against.
            File.WriteAllText(Path.Combine(m_dir, "site", "latest.txt"), "update 1.1.msi\n");
            File.WriteAllText(Path.Combine(m_dir, "site", "update 1.1.msi"), "package");
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// The child process: runs the check as the program would, answering Yes to every dialog,
        /// and prints the dialogs' texts and the result. Restarted by UpdateLauncher without
        /// arguments, it only leaves a mark.
        /// </summary>
        static void Main(string[] args)
        {
            // UpdateLauncher restarts the app with no arguments, so an empty list marks the
            // restart; the marker goes into the data home taken from the environment.
            if (args.Length == 0)
            {
                File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "restarted"), "");
                return;
            }
            using (DialogAnswerer answerer = new DialogAnswerer(DialogResult.Yes))
            {
                // A bare Form owns the dialogs; the returned bool tells whether an installer was
                // started.
                bool started = UpdateChecker.PerformUpdateCheck(new Form(), new UpdaterDetails());
                // Prints the dialog texts and the result joined by '|', for example Prompt +
                // "|True" after one dialog and a started install.
                Console.Write(string.Join("|", answerer.Texts) + "|" + started);
            }
        }

        /// <summary>
        /// Runs the check in a child process whose settings name the site given and, if not null,
        /// the last package installed; the update site stand-in serves m_dir/site.
        /// </summary>
        string RunCheck(bool siteUp, string lastPackage)
        {
            // Port 0 lets serve.sh pick a free port, which it reports on its first line of output.
            ProcessStartInfo serve = new ProcessStartInfo("sh", "\"" + Path.Combine(Stubs, "update-site/serve.sh") + "\" \"" + Path.Combine(m_dir, "site") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process site = Process.Start(serve))
            {
                try
                {
                    // ReadLine blocks until the script prints its port line, so the port is known
                    // before the settings file is written.
                    string port = Regex.Match(site.StandardOutput.ReadLine(), @"port (\d+)").Groups[1].Value;
                    // For the unreachable case the server is killed after handing out its port, so
                    // the settings name a port whose server is gone.
                    if (!siteUp)
                    {
                        site.Kill();
                        site.WaitForExit();
                    }
                    // The key LastUpdatePackage is left out when lastPackage is null, so the
                    // missing-key default applies.
                    File.WriteAllText(Path.Combine(m_userData, "ZX ROM Cartridge Creator.ini"), "[Updates]\nSite=http://127.0.0.1:" + port + "/\n"
                        + (lastPackage != null ? "LastUpdatePackage=" + lastPackage + "\n" : ""));

                    // Reruns this assembly under mono with the single argument "check", which
                    // sends Main down the update path.
                    var psi = new ProcessStartInfo("mono", "\"" + typeof(UpdateCheckerTests).Assembly.Location + "\" check")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    };
                    // Puts the stubs msiexec first on PATH; it writes its arguments to
                    // MSIEXEC_LOG, one per line, and the tests read them back from there.
                    psi.EnvironmentVariables["PATH"] = Path.Combine(Stubs, "msiexec") + ":" + Environment.GetEnvironmentVariable("PATH");
                    psi.EnvironmentVariables["MSIEXEC_LOG"] = Path.Combine(m_dir, "msiexec.log");
                    psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(m_dir, "data");
                    using (Process check = Process.Start(psi))
                    {
                        // Reading all output before WaitForExit keeps the child from stalling on a
                        // full redirected pipe.
                        string output = check.StandardOutput.ReadToEnd();
                        // A 30 s limit makes a hung child fail the test rather than block it.
                        Assert.True(check.WaitForExit(30000));
                        return output;
                    }
                }
                finally
                {
                    // Stops the site whatever the outcome; in the unreachable case it has already
                    // exited.
                    if (!site.HasExited) site.Kill();
                }
            }
        }

        [Fact]
        public void ANewPackageIsDownloadedRecordedAndInstalledByTheLauncher()
        {
            // The recorded package is 1.0 and the site lists 1.1, so the prompt is shown once and
            // an install is started.
            Assert.Equal(Prompt + "|True", RunCheck(true, "update 1.0.msi"));

            string package = Path.Combine(m_userData, "update 1.1.msi");
            Assert.Equal("package", File.ReadAllText(package));
            Assert.Contains("LastUpdatePackage=update 1.1.msi", File.ReadAllText(Path.Combine(m_userData, "ZX ROM Cartridge Creator.ini")));
            string log = Path.Combine(m_dir, "msiexec.log");
            string restarted = Path.Combine(m_dir, "data", "restarted");
            // Polls up to 200 × 100 ms = 20 s for the restart marker before the log and the marker
            // are checked.
            for (int i = 0; i < 200 && !File.Exists(restarted); i++) System.Threading.Thread.Sleep(100);
            // Expects msiexec's arguments one per line: /i, the downloaded package path, /passive
            // and /norestart.
            Assert.Equal(new[] { "/i", package, "/passive", "/norestart" }, File.ReadAllLines(log));
            Assert.True(File.Exists(restarted));
        }

        [Fact]
        public void ThePackageAlreadyInstalledStartsNothing()
        {
            // The recorded package equals the listed one, so only the up-to-date message appears
            // and nothing is downloaded or run.
            Assert.Equal("ZX ROM Cartridge Creator is up to date.|False", RunCheck(true, "update 1.1.msi"));

            Assert.False(File.Exists(Path.Combine(m_userData, "update 1.1.msi")));
            Assert.False(File.Exists(Path.Combine(m_dir, "msiexec.log")));
        }

        [Fact]
        public void AnUnreachableSiteStartsNothing()
        {
            string output = RunCheck(false, null);

            // Only the start of the output and the trailing result are pinned; any text between
            // them is not checked.
            Assert.StartsWith("The update site could not be reached.", output);
            Assert.EndsWith("|False", output);
        }
    }
}
