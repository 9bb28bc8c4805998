using System;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// The metadata of a file stored for large file transfer.
    /// </summary>
    public class LargeFileInfo
    {
        /// <summary>
        /// Returns the globally unique folder name of the file.
        /// </summary>
        public string Id { get; set; }

        public string FileName { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Returns the size of the file, in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Returns the size of the stored container that holds the file, in bytes.
        /// </summary>
        public long ContainerSize { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// Returns whether the file may not be downloaded until a malware scan released it.
        /// </summary>
        public bool IsQuarantined { get; set; }

        /// <summary>
        /// Returns whether the recipient has to personalize the file before downloading it.
        /// </summary>
        public bool IsPersonalizationRequired { get; set; }

        /// <summary>
        /// Returns the address of the web portal the file is stored on, for a file of another portal.
        /// </summary>
        public string RemoteWebPortalUrl { get; set; }

        /// <summary>
        /// Whether the upload is complete.
        /// </summary>
        public Storage.LargeFileStatus Status { get; set; }

        /// <summary>
        /// Returns the metadata row for this file.
        /// </summary>
        public Storage.LargeFileMetadata ToMetadata()
        {
            return new Storage.LargeFileMetadata
            {
                FolderId = Id,
                Filename = FileName,
                MimeType = MimeType,
                Size = Size,
                ContainerSize = ContainerSize,
                Created = Created,
                Status = Status,
                IsQuarantined = IsQuarantined,
                IsPersonalizationRequired = IsPersonalizationRequired,
                RemoteWebPortalUrl = RemoteWebPortalUrl,
            };
        }
    }
}
