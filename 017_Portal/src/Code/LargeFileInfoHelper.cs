using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Security;

namespace Portal.Code
{
    /// <summary>
    /// Reads the metadata of a large file from the id of a download link, in each form a link may have.
    /// </summary>
    public static class LargeFileInfoHelper
    {
        /// <summary>
        /// Legacy GUIDs and 8-character short links name the file directly; 24-character legacy ids
        /// carry the folder id, the recipient hash and a truncated HMAC over both; current ids are
        /// an <see cref="EncryptedFileId"/>. Links without a recipient are refused when
        /// personalized links are required.
        /// </summary>
        /// <returns>The metadata, or null if the storage has no such file.</returns>
        /// <exception cref="FileNotPersonalizedException">The link has no recipient, but personalized links are required.</exception>
        /// <exception cref="InvalidOperationException">A legacy id was changed.</exception>
        public static async Task<LargeFileInfo> GetMetadataAsync([NotNull] string id, [NotNull] FileManagementConfigurationSection configuration, [NotNull] IStorageService storageService, [NotNull] ISecureDataService secureDataService)
        {
            if (Guid.TryParse(id, out _))
            {
                return await storageService.GetMetaDataAsync(id, false);
            }

            if (id.Length == 8)
            {
                if (configuration.PersonalizedLinks.AreRequired)
                {
                    throw new FileNotPersonalizedException();
                }

                return await storageService.GetMetaDataAsync(id, false);
            }

            if (id.Length == 24)
            {
                string folderId = id.Substring(0, 8);
                string recipientHash = id.Substring(8, 8);
                using (HMAC hmac = secureDataService.GetHMAC())
                {
                    if (id.Substring(16, 8) != Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(folderId + recipientHash)), 0, 6))
                    {
                        throw new InvalidOperationException("The id has been tampered with.");
                    }
                }

                return await storageService.GetMetaDataAsync(folderId, false);
            }

            var fileId = new EncryptedFileId(HttpServerUtility.UrlTokenDecode(id), secureDataService);
            if (configuration.PersonalizedLinks.AreRequired && fileId.Recipient.IsNullOrEmpty())
            {
                throw new FileNotPersonalizedException();
            }

            return await storageService.GetMetaDataAsync(fileId.FolderId, false);
        }
    }
}
