using System;
using System.IO;

namespace CartridgeCreator
{
    /// <summary>
    /// Helpers for the file paths held in a compilation file
    /// </summary>
    internal static class FilePathHelper
    {
        /// <summary>
        /// Characters Windows does not allow in a folder name. The list is fixed, not taken from
        /// the running system, because the exported zip is meant to be unpacked on Windows.
        /// </summary>
        private static readonly char[] m_invalidFolderChars = { '"', '<', '>', '|', ':', '*', '?', '\\', '/' };

        /// <summary>
        /// A path written relative to the compilation is taken from baseDirectory, the
        /// compilation's folder. An absolute path is returned unchanged. For example, "games\jet.p"
        /// with "C:\roms" gives "C:\roms\games\jet.p".
        /// </summary>
        public static string GetFullFilePath(string filePath, string baseDirectory)
        {
            // Combine returns filePath itself when it is rooted.
            return Path.Combine(baseDirectory, filePath);
        }

        /// <summary>
        /// Removes the characters that cannot appear in a folder name, and control characters,
        /// then trims spaces. For example, "Blue: Soft?" gives "Blue Soft". Returns "" when
        /// nothing is left.
        /// </summary>
        public static string MakeValidFolderName(string name)
        {
            string folder = "";

            foreach (char c in name)
            {
                if (c >= ' ' && Array.IndexOf(m_invalidFolderChars, c) < 0)
                {
                    folder += c;
                }
            }

            return folder.Trim();
        }
    }
}
