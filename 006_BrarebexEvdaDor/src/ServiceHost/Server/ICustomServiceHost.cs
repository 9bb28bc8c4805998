using System;

namespace Brarebex.EvdaDor.ServiceHost.Server
{
    /// <summary>
    /// A host of one web service; disposing it closes the host.
    /// </summary>
    public interface ICustomServiceHost : IDisposable
    {
        /// <summary>
        /// Opens the host, so it accepts calls.
        /// </summary>
        void Open();
    }
}
