using Newtonsoft.Json;
using System;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    public partial class WaitHandle
    {
        /// <summary>
        /// Initializes a new instance of the WaitHandle class.
        /// </summary>
        public WaitHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the WaitHandle class.
        /// </summary>
        public WaitHandle(string type = default(string), object handle = default(object), SafeWaitHandle safeWaitHandle = default(SafeWaitHandle))
        {
            // All three values are optional and may be null after deserialization.
            Type = type;
            Handle = handle;
            SafeWaitHandle = safeWaitHandle;
        }

        /// <summary>
        /// This maps to the JSON "$type" member, which carries a type name in the serialized
        /// payload rather than regular data.
        /// </summary>
        [JsonProperty(PropertyName = "$type")]
        public string Type { get; set; }

        /// <summary>
        /// Handle is an untyped object, so its contents depend entirely on what the JSON holds.
        /// </summary>
        [JsonProperty(PropertyName = "handle")]
        public object Handle { get; set; }

        /// <summary>
        /// This nests the handle model defined alongside, not the platform's own handle type.
        /// </summary>
        [JsonProperty(PropertyName = "safeWaitHandle")]
        public SafeWaitHandle SafeWaitHandle { get; set; }

    }
}
