using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace CartridgeCreator.Utilities
{
    /// <summary>
    /// Help > Check for Updates. The update site (setting Site in [Updates], ending in '/') holds
    /// latest.txt, which names its newest installer package; the package sits beside it.
    /// </summary>
    public static class UpdateChecker
    {
        private const string DEFAULT_UPDATE_SITE = "http://www.cartridge-home.example/updates/";
        private const string LATEST_PACKAGE_NOTE = "latest.txt";

        /// <summary>
        /// When the site names a package other than the last one installed, and the user agrees,
        /// the package is downloaded to the user data folder and recorded as installed, then
        /// UpdateLauncher is started to install it once owner has closed, and owner is closed.
        /// Returns true only then.
        /// </summary>
        public static bool PerformUpdateCheck(Form owner, IUpdaterDetails details)
        {
            string site = UpdaterDetails.GetSetting("Site", DEFAULT_UPDATE_SITE);
            string package;
            string packagePath;

            using (WebClient client = new WebClient())
            {
                try
                {
                    package = client.DownloadString(site + LATEST_PACKAGE_NOTE).Trim();

                    if (package == details.LastUpdatePackage)
                    {
                        MessageBox.Show(owner, "ZX ROM Cartridge Creator is up to date.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }

                    if (MessageBox.Show(owner, "An update (" + package + ") is available.\n\nDownload and install it now? The program will close.", "Check for Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return false;

                    packagePath = Path.Combine(UpdaterDetails.UserDataPath, package);
                    client.DownloadFile(site + package, packagePath);
                }
                catch (WebException ex)
                {
                    MessageBox.Show(owner, "The update site could not be reached.\n\n" + ex.Message, "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            details.LastUpdatePackage = package;
            Process.Start(Path.Combine(Application.StartupPath, "UpdateLauncher.exe"), "\"" + packagePath + "\" \"" + Application.ExecutablePath + "\"");
            owner.Close();
            return true;
        }
    }
}
