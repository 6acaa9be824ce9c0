/*
 * Registration body carrying the app credentials, version, device name and position under
 * hyphenated JSON names.
 */
using Newtonsoft.Json;
using System;

namespace Evlabex.Network
{
    public class RegisterRequestPackage
    {
        /// <summary>
        /// Platform is preset here, and callers may overwrite it through the public setter.
        /// </summary>
        public RegisterRequestPackage()
        {
            Platform = "windowsSdk";
        }

        [JsonProperty("app-id")]
        public string AppId { get; set; }

        [JsonProperty("app-key")]
        public string AppKey { get; set; }
        [JsonProperty("system-key")]
        public string SystemKey { get; set; }


        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// windowsSDK
        /// </summary>
        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("device-name")]
        public string DeviceName { get; set; }


        /// <summary>
        /// Latitude and longitude serialize as 0 when never set.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }


        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }
}
