/*
 * Common reply fields; NetworkCenter presets Code to -801 and fills Message on client-side
 * failures.
 */
using Newtonsoft.Json;

namespace Evlabex.Network
{
    public class ResponseBase
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("debug")]
        public string Debug { get; set; }
    }
}
