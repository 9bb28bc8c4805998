namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Microsoft.Rest;

    /// <summary>
    /// Assets operations.
    /// </summary>
    public partial interface IAssets
    {
    }

    /// <summary>
    /// Assets operations (none is called from this library).
    /// </summary>
    public partial class Assets : IServiceOperations<EvdaDorClient>, IAssets
    {
        /// <summary>
        /// Initializes a new instance of the Assets class.
        /// </summary>
        public Assets(EvdaDorClient client)
        {
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }
    }
}
