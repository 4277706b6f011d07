using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UpdateLauncher
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both the installer path and the application path are required; with fewer arguments
            // nothing is installed.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: UpdaterLauncher <msiPath> <appPath>");
                return;
            }

            string msiPath = args[0];
            string appPath = args[1];

            // Wait a moment so the previous instance has time to exit
            Thread.Sleep(500);

            // Wait for the application to exit if it's still running
            string appExe = Path.GetFileName(appPath);
            // Matches by process name only, so every running process with the same executable name
            // is waited on, not just the one that launched this helper; an instance that never
            // exits blocks the update indefinitely.
            foreach (var proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appExe)))
            {
                proc.WaitForExit();
            }

            // Run MSI installer
            var psi = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/i \"{msiPath.Replace("\"", "")}\" /passive /norestart",
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Normal
            };

            // msiexec is left to decide the outcome; its exit code is not checked, so the app is
            // relaunched even if installation failed or was cancelled.
            var installer = Process.Start(psi);
            installer.WaitForExit();

            // Restart the updated app
            if (File.Exists(appPath))
            {
                Process.Start(appPath);
            }
        }
    }
}
