/*
 * Checks FileSystem against real temporary folders: the copy test builds a small template tree,
 * copies it twice with overwrite on and reads files back, while the path test touches no disk. The
 * finally block removes the whole temporary root.
 */
using System;
using System.IO;
using Common.FileSystemUtilities;
using Xunit;

namespace ProfileCreator.Tests
{
    public class FileSystemTests
    {
        [Fact]
        public void CopyDirectoryCopiesNestedTreeAndReplacesWhenOverwriting()
        {
            // A fresh GUID folder keeps runs apart and gives finally one folder to delete.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string source = Path.Combine(root, "template");
            Directory.CreateDirectory(Path.Combine(source, "swf", "src"));
            File.WriteAllText(Path.Combine(source, "swf", "src", "SkinTemplate.mxml"), "skin");
            File.WriteAllText(Path.Combine(source, "swf", ".actionScriptProperties"), "first");
            string destination = Path.Combine(root, "Profiles", "MyDevice");
            try
            {
                FileSystem.CopyDirectory(source, destination, true);
                Assert.Equal("skin", File.ReadAllText(Path.Combine(destination, "swf", "src", "SkinTemplate.mxml")));
                Assert.Equal("first", File.ReadAllText(Path.Combine(destination, "swf", ".actionScriptProperties")));

                File.WriteAllText(Path.Combine(source, "swf", ".actionScriptProperties"), "second");
                // The second copy lands on existing files, so it only succeeds and changes the
                // content because overwrite is true.
                FileSystem.CopyDirectory(source, destination, true);
                Assert.Equal("second", File.ReadAllText(Path.Combine(destination, "swf", ".actionScriptProperties")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ResolvePathStartsFromTheFolderOfTheGivenFile()
        {
            string executable = Path.Combine(Path.GetTempPath(), "kit", "bin", "ProfileCreator.exe");
            Assert.Equal(Path.Combine(Path.GetTempPath(), "kit", "bin", "x"), FileSystem.ResolvePath(executable, "./x"));
            // "../../x" climbs from bin past kit to the temp folder, since resolving starts at the
            // executable's folder.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "x"), FileSystem.ResolvePath(executable, "../../x"));
        }
    }
}
