using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CartridgeCreator.Utilities
{
    /// <summary>
    /// Keeps the name of the last update package installed, and the update site's address, in
    /// the [Updates] section of the program's settings file.
    /// </summary>
    public class UpdaterDetails : IUpdaterDetails
    {
        private const string SECTION = "Updates";

        [DllImport("kernel32.dll")]
        private static extern bool  WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName );

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(String lpAppName, String lpKeyName, String lpDefault, StringBuilder lpReturnedString, int nSize, String lpFileName);

        public string LastUpdatePackage
        {
            get { return GetSetting("LastUpdatePackage", ""); }
            set { WritePrivateProfileString(SECTION, "LastUpdatePackage", value, UserDataPath + "\\" + frmCartridgeCreator.SETTINGS_FILE_NAME); }
        }

        /// <summary>
        /// A value of the [Updates] section, or defaultValue when it is not set. Values longer than
        /// 1023 characters come back truncated.
        /// </summary>
        internal static string GetSetting(string key, string defaultValue)
        {
            const int maxreturn = 1024;
            StringBuilder sb = new StringBuilder(maxreturn);
            GetPrivateProfileString(SECTION, key, defaultValue, sb, maxreturn, UserDataPath + "\\" + frmCartridgeCreator.SETTINGS_FILE_NAME);
            return sb.ToString();
        }

        /// <summary>
        /// The main window's user data folder, created if it doesn't exist.
        /// </summary>
        internal static string UserDataPath
        {
            get { return frmCartridgeCreator.GetUserDataPath(); }
        }
    }
}
