using System;
using System.IO;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// A stream together with the name of the file it reads.
    /// </summary>
    public interface INamedStream : IDisposable
    {
        string Name { get; }

        Stream Stream { get; }
    }
}
