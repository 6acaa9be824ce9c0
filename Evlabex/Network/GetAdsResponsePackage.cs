/*
 * Payload of the ad list reply; ADItems stays null when the reply has no ad-list field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evlabex.Network
{
    public class GetAdsResponsePackage
    {
        [JsonProperty("ad-list")]
        public List<ADItem> ADItems { get; set; }

        [JsonProperty("template-id")]
        public int TemplateId { get; set; }
    }
}
