/*
 * Registration reply fields that the device uses afterwards, mapped from hyphenated JSON keys such
 * as device-secret.
 */
using Newtonsoft.Json;

namespace Evlabex.Network
{
    public class RegisterResponsePackage : PackageBase
    {
        [JsonProperty("device-secret")]
        public string DeviceSecret { get; set; }

        [JsonProperty("topic-productkey")]
        public string TopicProductkey { get; set; }

        [JsonProperty("topic-subcommand")]
        public string TopicSubcommand { get; set; }
    }
}
