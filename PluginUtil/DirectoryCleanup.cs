using System.IO;

namespace PluginUtil
{
    public class DirectoryCleanup
    {
        /// <summary>
        /// Deletes the directory.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive]. If false and there are sub directories or files in the directory to be deleted, it throws an IO exception.</param>
        public static void DeleteDirectory(string path, bool recursive)
        {
            if (recursive)
            {
                // Subdirectories are emptied and removed first, so the final Directory.Delete
                // finds this folder empty.
                foreach (var dir in Directory.GetDirectories(path))
                {
                    DeleteDirectory(dir, recursive);
                }
            }

            foreach (var file in Directory.GetFiles(path))
            {
                var fileAttributes = File.GetAttributes(file);
                // Directory.Delete throws on read-only files, so the flag is cleared first; the
                // XOR only runs when the bit is set, so it always turns it off.
                if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(file, fileAttributes ^ FileAttributes.ReadOnly);
                }

                File.Delete(file);
            }

            // Without recursion, any remaining subdirectory makes this throw an IOException.
            Directory.Delete(path);
        }
    }
}
