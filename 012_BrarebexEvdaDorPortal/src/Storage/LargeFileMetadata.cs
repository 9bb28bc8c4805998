/*
 * Maps one row of LargeFile.Metadata through Entity Framework annotations and converts it to the
 * LargeFileInfo that the rest of the portal uses.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// The metadata row of a stored file.
    /// </summary>
    [Table("Metadata", Schema = "LargeFile")]
    public class LargeFileMetadata
    {
        /// <summary>
        /// Eight characters match the ids StorageService.CreateFileIdAsync generates, so the same
        /// string names the row and the container folder.
        /// </summary>
        [Key]
        [StringLength(8)]
        public string FolderId { get; set; }

        public string Filename { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Size is the file's own length; ContainerSize is what the backend holds, set from the
        /// container file once upload or transfer completes.
        /// </summary>
        public long Size { get; set; }

        public long ContainerSize { get; set; }

        public DateTime Created { get; set; }

        public LargeFileStatus Status { get; set; }

        public bool IsQuarantined { get; set; }

        public bool IsPersonalizationRequired { get; set; }

        /// <summary>
        /// The role the content is still to be fetched from; null once the content is here.
        /// </summary>
        public string RemoteWebPortalUrl { get; set; }

        public LargeFileInfo ToInfo()
        {
            return new LargeFileInfo
            {
                Id = FolderId,
                FileName = Filename,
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
