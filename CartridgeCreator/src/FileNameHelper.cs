/*
 * Builds a file path whose name carries a "(computer-cartridge)" tag before the extension, keeping
 * the directory, or returns the path unchanged when appendInfo is false.
 */
using System;
using System.IO;

namespace CartridgeCreator
{
    /// <summary>
    /// Helpers for appending a "(computer-cartridge)" suffix to file names
    /// </summary>
    internal static class FileNameHelper
    {
        public static string AppendComputerCartridgeInfo(string filePath, string computer, string cartridge, bool appendInfo)
        {
            if (!appendInfo)
            {
                return filePath;
            }

            string ext = Path.GetExtension(filePath);
            // Trimming drops stray spaces so the suffix check below sees the real end of the name
            // and only one space separates the tag.
            string nameOnly = Path.GetFileNameWithoutExtension(filePath).Trim();
            string dir = Path.GetDirectoryName(filePath);

            string suffix = "(" + computer + "-" + cartridge + ")";

            // A name already ending with the tag, in any casing, is not tagged twice: "game
            // (c64-ef)" with suffix "(C64-EF)" becomes "game (C64-EF)".
            if (nameOnly.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                int idx = nameOnly.Length - suffix.Length;
                nameOnly = nameOnly.Substring(0, idx) + suffix;
            }
            else
            {
                nameOnly = nameOnly + " " + suffix;
            }

            string finalPath;
            // A bare file name has no directory part, so the result stays a bare name.
            if (string.IsNullOrEmpty(dir))
            {
                finalPath = nameOnly + ext;
            }
            else
            {
                finalPath = Path.Combine(dir, nameOnly + ext);
            }

            return finalPath;
        }
    }
}
