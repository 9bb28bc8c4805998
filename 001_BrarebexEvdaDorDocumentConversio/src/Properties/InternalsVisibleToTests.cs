using System.Runtime.CompilerServices;

// The tests disarm PDF documents with the internal PdfDisarm directly.
[assembly: InternalsVisibleTo("Security.Tests")]
