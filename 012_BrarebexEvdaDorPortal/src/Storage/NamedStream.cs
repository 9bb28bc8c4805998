using System.IO;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// A stream together with the name of the file it reads; disposing it disposes the stream.
    /// </summary>
    public sealed class NamedStream : INamedStream
    {
        public NamedStream(string name, Stream stream)
        {
            Name = name;
            Stream = stream;
        }

        public string Name { get; }

        public Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
