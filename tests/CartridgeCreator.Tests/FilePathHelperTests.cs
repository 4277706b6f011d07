/*
 * Checks FilePathHelper. A relative path with backslashes is resolved against a compilation
 * folder, and the test creates a real file there first. An absolute path passes through unchanged,
 * and folder names lose their invalid characters.
 */
using System;
using System.IO;
using Xunit;

namespace CartridgeCreator.Tests
{
    public class FilePathHelperTests
    {
        [Fact]
        public void ARelativePathWithBackslashesIsFoundFromTheCompilationFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "comp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Blue Soft"));
            File.WriteAllText(Path.Combine(dir, "Blue Soft", "jet.p"), "");

            // Resolution is proved by the file existing on disk, not by comparing path strings.
            Assert.True(File.Exists(FilePathHelper.GetFullFilePath("Blue Soft\\jet.p", dir)));
        }

        [Fact]
        public void AnAbsolutePathIsReturnedUnchanged()
        {
            Assert.Equal("/games/jet.p", FilePathHelper.GetFullFilePath("/games/jet.p", "/roms"));
        }

        [Fact]
        public void InvalidFolderCharactersAreRemoved()
        {
            Assert.Equal("Blue Soft", FilePathHelper.MakeValidFolderName("Blue: Soft?"));
            // Spaces are kept, and a name made only of invalid characters becomes the empty
            // string.
            Assert.Equal("", FilePathHelper.MakeValidFolderName("<*>"));
        }
    }
}
