using System;
using System.Collections.Generic;
using System.IO;

namespace CartridgeCreator.Common
{
    /// <summary>
    /// This class should be instantiated once when project file to be saved, and then
    /// it can remap paths based on the stored map while saving.
    /// </summary>
    public class PathRemapper
    {
        /// <summary>
        /// Keys compare ignoring case, so a repeated old directory in any case overwrites the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<string, string> _pathMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void AddReplacement(string oldFilePath, string newFilePath)
        {
            if (string.IsNullOrEmpty(oldFilePath) || string.IsNullOrEmpty(newFilePath))
            {
                throw new ArgumentException("Paths cannot be null or empty.");
            }

            // Normalize paths
            oldFilePath = Path.GetFullPath(oldFilePath);
            // Both paths are made absolute first so a relative and an absolute spelling of one
            // file split into the same segments.
            newFilePath = Path.GetFullPath(newFilePath);

            // Split paths into segments
            var oldSegments = oldFilePath.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            var newSegments = newFilePath.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            // Matching trailing segments are dropped, so only the differing leading directories
            // are mapped. Example: C:\A\B\x.p to D:\Q\B\x.p stores C:\A\ to D:\Q\.
            int oldIndex = oldSegments.Length - 1;
            int newIndex = newSegments.Length - 1;

            // Walk backwards to find the common suffix
            while (oldIndex >= 0 && newIndex >= 0 && string.Equals(oldSegments[oldIndex], newSegments[newIndex], StringComparison.OrdinalIgnoreCase))
            {
                oldIndex--;
                newIndex--;
            }

            // Construct the mapped directories
            string oldDirMap = string.Join(Path.DirectorySeparatorChar.ToString(), oldSegments, 0, oldIndex + 1);
            // If every segment matches, both maps fall back to a lone separator and the mapping is
            // root to root.
            string newDirMap = string.Join(Path.DirectorySeparatorChar.ToString(), newSegments, 0, newIndex + 1);

            // Ensure trailing separators for conceptual correctness as directory paths
            if (!oldDirMap.EndsWith(Path.DirectorySeparatorChar.ToString()))
                oldDirMap += Path.DirectorySeparatorChar;
            // The trailing separator keeps C:\A\ from matching files under C:\AB\.
            if (!newDirMap.EndsWith(Path.DirectorySeparatorChar.ToString()))
                newDirMap += Path.DirectorySeparatorChar;

            // Store in map
            _pathMap[oldDirMap] = newDirMap;
        }

        public string Remap(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                // Null and empty input come back unchanged instead of reaching Path.GetFullPath.
                return filePath;
            }

            // Normalize paths
            filePath = Path.GetFullPath(filePath);

            // Entries are tried in dictionary order and the first matching prefix wins, so
            // overlapping old directories can pick either mapping.
            foreach (var kvp in _pathMap)
            {
                if (filePath.StartsWith(kvp.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // Strip the old base directory
                    string remaining = filePath.Substring(kvp.Key.Length);
                    // Combine with the new base
                    return Path.Combine(kvp.Value, remaining);
                }
            }

            // If no base path matches, return original
            return filePath;
        }

        public void Clear()
        {
            _pathMap.Clear();
        }
    }
}
