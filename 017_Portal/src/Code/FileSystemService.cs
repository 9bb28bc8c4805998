/*
 * Resolves relative paths against a root folder, of which only ProgramFiles is handled, and
 * creates directories on request.
 */
using System;
using System.IO;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Infrastructure.IO;

namespace Portal.Code
{
    /// <summary>
    /// Maps relative paths to folders of the portal's installation; the portal's site folder is its installation folder.
    /// </summary>
    [UsedImplicitly]
    internal sealed class FileSystemService : IFileSystemService
    {
        public string MapPath(string relativePath, RelativePathRoot root)
        {
            if (relativePath == null)
            {
                throw new ArgumentNullException(nameof(relativePath));
            }

            string rootPath;
            switch (root)
            {
                case RelativePathRoot.ProgramFiles:
                    rootPath = AppDomain.CurrentDomain.BaseDirectory;
                    break;
                // Any other root, including values outside the enum, throws rather than picking a
                // folder.
                default:
                    throw new ArgumentOutOfRangeException(nameof(root), root, null);
            }

            // An empty path yields the root itself; otherwise Path.Combine joins them, e.g. "Logs"
            // gives the base directory plus Logs, and an absolute relativePath replaces the root
            // entirely.
            return relativePath.Length == 0 ? rootPath : Path.Combine(rootPath, relativePath);
        }

        public void EnsureDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
