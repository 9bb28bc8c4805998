/*
 * Immutable result of disarming one file: the original file name, its original document type and
 * the converted content. Name and content must not be null.
 */
using System;
using System.IO;
using Brarebex.EvdaDor.RazorModels;

namespace Brarebex.EvdaDor.Security
{
    public class DisarmedAttachment
    {
        public string OriginalFileName { get; }
        public OriginalDocumentType OriginalDocumentType { get; }
        /// <summary>
        /// The stream is stored as given. When it comes from DisarmAttachmentAsync it has already
        /// been rewound to the start.
        /// </summary>
        public Stream Content { get; }

        public DisarmedAttachment(string originalFileName, OriginalDocumentType originalDocumentType, Stream content)
        {
            OriginalFileName = originalFileName ?? throw new ArgumentNullException(nameof(originalFileName));
            OriginalDocumentType = originalDocumentType;
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }
    }
}
