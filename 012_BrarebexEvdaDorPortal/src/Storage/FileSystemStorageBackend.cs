/*
 * Stores each container as the file <root>/<id>/<id> on a local path or UNC share and treats a
 * folder as a stored file only when that container file exists. Writes always append, which suits
 * chunked uploads, and removal deletes the whole id folder. The legacy members read and delete a
 * metadata.xml beside the container, kept for moving that metadata elsewhere.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// Keeps each container as &lt;root&gt;/&lt;id&gt;/&lt;id&gt; (a local directory or a UNC share). Older versions kept
    /// the metadata as &lt;root&gt;/&lt;id&gt;/metadata.xml beside it.
    /// </summary>
    public class FileSystemStorageBackend : IStorageBackendWithLegacyMetadata
    {
        private const string LegacyMetadataFileName = "metadata.xml";

        private static readonly XmlSerializer _LegacyMetadataSerializer = new XmlSerializer(typeof(LargeFileInfo));

        public FileSystemStorageBackend(string rootPath)
        {
            RootPath = rootPath;
        }

        public string RootPath { get; }

        /// <summary>
        /// The id is used as both folder and file name, so it must be a valid single path segment.
        /// </summary>
        private string GetContainerPath(string id) => Path.Combine(RootPath, id, id);

        public Task<IEnumerable<string>> EnumerateFilesAsync(CancellationToken cancellationToken)
        {
            // A missing root gives an empty list, and folders without a container file, such as
            // one left holding only metadata.xml, are left out.
            IEnumerable<string> ids = Directory.Exists(RootPath)
                ? Directory.EnumerateDirectories(RootPath).Select(Path.GetFileName).Where(id => File.Exists(GetContainerPath(id))).ToList()
                : new List<string>();
            return Task.FromResult(ids);
        }

        public Task RemoveFilesAsync(IEnumerable<string> ids, CancellationToken cancellationToken)
        {
            foreach (string id in ids)
            {
                cancellationToken.ThrowIfCancellationRequested();
                string folder = Path.Combine(RootPath, id);
                if (Directory.Exists(folder))
                {
                    // Recursive, so a legacy metadata.xml or anything else in the folder goes too;
                    // ids without a folder are skipped silently.
                    Directory.Delete(folder, true);
                }
            }

            return Task.CompletedTask;
        }

        public long GetContainerSize(string id) => new FileInfo(GetContainerPath(id)).Length;

        /// <summary>
        /// FileShare.Read lets several downloads read the same container at once while no writer
        /// holds it.
        /// </summary>
        public Stream OpenRead(string id) => new FileStream(GetContainerPath(id), FileMode.Open, FileAccess.Read, FileShare.Read);

        public Stream OpenWrite(string id)
        {
            Directory.CreateDirectory(Path.Combine(RootPath, id));
            // The folder is created on the first chunk; Append puts each further chunk at the end,
            // and FileShare.None admits only one writer at a time.
            return new FileStream(GetContainerPath(id), FileMode.Append, FileAccess.Write, FileShare.None);
        }

        public Task<IEnumerable<LargeFileInfo>> EnumerateLegacyMetadataAsync(CancellationToken cancellationToken)
        {
            var infos = new List<LargeFileInfo>();
            if (Directory.Exists(RootPath))
            {
                foreach (string folder in Directory.EnumerateDirectories(RootPath))
                {
                    string path = Path.Combine(folder, LegacyMetadataFileName);
                    if (File.Exists(path))
                    {
                        using (FileStream stream = File.OpenRead(path))
                        {
                            // The id is always taken from the folder name, overriding whatever id
                            // the XML holds.
                            var info = (LargeFileInfo)_LegacyMetadataSerializer.Deserialize(stream);
                            info.Id = Path.GetFileName(folder);
                            infos.Add(info);
                        }
                    }
                }
            }

            return Task.FromResult<IEnumerable<LargeFileInfo>>(infos);
        }

        public Task RemoveLegacyMetadataAsync(string id, CancellationToken cancellationToken)
        {
            // Only the metadata file is removed; the container stays.
            File.Delete(Path.Combine(RootPath, id, LegacyMetadataFileName));
            return Task.CompletedTask;
        }
    }
}
