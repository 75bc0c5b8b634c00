using System.IO;

namespace Common.FileSystemUtilities
{
    /// <summary>
    /// File system helpers for copying profile folders and finding files beside the executable.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// Copies every file and subfolder of sourceDirectory, dot files included, into
        /// destinationDirectory, creating it and its parents as needed. An existing file is
        /// replaced when overwrite is true.
        /// </summary>
        public static void CopyDirectory(string sourceDirectory, string destinationDirectory, bool overwrite)
        {
            Directory.CreateDirectory(destinationDirectory);
            foreach (string file in Directory.GetFiles(sourceDirectory))
            {
                File.Copy(file, Path.Combine(destinationDirectory, Path.GetFileName(file)), overwrite);
            }
            foreach (string directory in Directory.GetDirectories(sourceDirectory))
            {
                CopyDirectory(directory, Path.Combine(destinationDirectory, Path.GetFileName(directory)), overwrite);
            }
        }

        /// <summary>
        /// The full path of relativePath taken from the folder that holds the file path.
        /// </summary>
        public static string ResolvePath(string path, string relativePath)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), relativePath));
        }
    }
}
