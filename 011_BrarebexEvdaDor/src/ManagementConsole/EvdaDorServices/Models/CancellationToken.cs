using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    public partial class CancellationToken
    {
        /// <summary>
        /// Initializes a new instance of the CancellationToken class.
        /// </summary>
        public CancellationToken()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CancellationToken class.
        /// </summary>
        public CancellationToken(bool? isCancellationRequested = default(bool?), bool? canBeCanceled = default(bool?), WaitHandle waitHandle = default(WaitHandle))
        {
            // This is a data model that mirrors a token's state as JSON. It is not the
            // System.Threading token and cannot cancel anything.
            IsCancellationRequested = isCancellationRequested;
            // The properties have private setters, so this constructor and the deserializer are
            // the only ways to fill them.
            CanBeCanceled = canBeCanceled;
            // The wait handle may be null when the JSON omits it.
            WaitHandle = waitHandle;
        }

        /// <summary>
        /// Gets
        /// </summary>
        [JsonProperty(PropertyName = "isCancellationRequested")]
        public bool? IsCancellationRequested { get; private set; }

        /// <summary>
        /// Gets
        /// </summary>
        [JsonProperty(PropertyName = "canBeCanceled")]
        public bool? CanBeCanceled { get; private set; }

        /// <summary>
        /// Gets
        /// </summary>
        [JsonProperty(PropertyName = "waitHandle")]
        public WaitHandle WaitHandle { get; private set; }

    }
}
