/*
 * Carries a URL and an error text back from an upload, and is serializable.
 */
using System;

namespace Portal.Code
{
    [Serializable]
    public class FileUploadResult
    {
        public string Url { get; set; }

        public string Error { get; set; }
    }
}
