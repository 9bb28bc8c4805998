/*
 * Immutable pair of a file's name and identifier, fixed at construction without validation.
 */
namespace Portal.Models
{
    public class FileDownloadLandingModel
    {
        public FileDownloadLandingModel(string fileName, string fileId)
        {
            FileName = fileName;
            FileId = fileId;
        }

        public string FileName { get; }
        public string FileId { get; }
    }
}
