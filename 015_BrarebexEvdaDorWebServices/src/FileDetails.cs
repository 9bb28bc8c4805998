namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Wrappers a File.
    /// </summary>
    public class FileDetails
    {
        /// <summary>
        /// Initializses a new instance of the <see cref="FileDetails"/> class.
        /// </summary>
        public FileDetails()
        {
        }

        /// <summary>
        /// Initializses a new instance of the <see cref="FileDetails"/> class.
        /// </summary>
        /// <param name="filename"> The filename. </param>
        /// <param name="content"> The content of the file. </param>
        public FileDetails(string filename, byte[] content)
        {
            // Content keeps the same array reference, so changes to the caller's array are visible
            // here.
            Filename = filename;
            Content = content;
        }

        /// <summary>
        /// Gets or sets the Filename.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        public byte[] Content { get; set; }
    }
}
