using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    public partial class SafeWaitHandle
    {
        /// <summary>
        /// Initializes a new instance of the SafeWaitHandle class.
        /// </summary>
        public SafeWaitHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SafeWaitHandle class.
        /// </summary>
        public SafeWaitHandle(bool? isInvalid = default(bool?), bool? isClosed = default(bool?))
        {
            // The setters are private, so these values can only be supplied here or by the JSON
            // deserializer.
            IsInvalid = isInvalid;
            // Null means the state was not reported, which is distinct from false.
            IsClosed = isClosed;
        }

        /// <summary>
        /// Gets
        /// </summary>
        [JsonProperty(PropertyName = "isInvalid")]
        public bool? IsInvalid { get; private set; }

        /// <summary>
        /// Gets
        /// </summary>
        [JsonProperty(PropertyName = "isClosed")]
        public bool? IsClosed { get; private set; }

    }
}
