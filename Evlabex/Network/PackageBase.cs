/*
 * Base for request bodies; serializes the device identifier as device-uuid.
 */
using Newtonsoft.Json;

namespace Evlabex.Network
{
    public class PackageBase
    {
        [JsonProperty("device-uuid")]
        public string DeviceUuid { get; set; }
    }
}
