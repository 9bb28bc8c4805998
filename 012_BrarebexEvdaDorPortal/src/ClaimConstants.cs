using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// The claim a web role gets when it authenticates to another portal role, so that it may
    /// upload large files there.
    /// </summary>
    public static class ClaimConstants
    {
        public const string LargeFilesUploadClaimType = ClaimType.Read;

        public const string LargeFilesClaimValue = ClaimResource.LargeFiles;
    }
}
