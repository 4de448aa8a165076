using System.IO;

namespace Toolbox.Files
{
    public static class PathNaming
    {
        /// <summary>
        /// Creates the folder a file is to be written to, if it does not exist yet.
        /// </summary>
        public static void CreateIfNonExisting(string fileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }
    }
}
