using System;
using System.Web;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;

namespace Portal.Code
{
    /// <summary>
    /// Links to large files stored on the portal.
    /// </summary>
    public static class LargeFile
    {
        /// <summary>
        /// Builds the link of the portal's download route, &lt;portal&gt;/File/&lt;id&gt;, the id being the
        /// encrypted file id made URL-safe. The external URL is used when asked for or when no internal one is set.
        /// </summary>
        public static Uri CreateDownloadUrl([NotNull] string folderId, [CanBeNull] byte[] encryptionKey, [CanBeNull] string recipient, [NotNull] ISecureDataService secureDataService,
            [NotNull] IBasicWebPortalConfigurationService webPortalConfigurationService, bool useExternalWebPortalUrl, bool isPasswordProtected)
        {
            var id = HttpServerUtility.UrlTokenEncode(new EncryptedFileId(folderId, encryptionKey, recipient, isPasswordProtected).Encrypt(secureDataService));

            var baseUri = useExternalWebPortalUrl ? webPortalConfigurationService.ExternalServerUrl : webPortalConfigurationService.InternalServerUrl ?? webPortalConfigurationService.ExternalServerUrl;
            var baseAddress = baseUri.AbsoluteUri;
            if (!baseAddress.EndsWith("/", StringComparison.Ordinal))
            {
                baseAddress += "/";
            }

            return new Uri(baseAddress + "File/" + id);
        }
    }
}
