/*
 * Builds the body of an ad status report: a list of ad IDs, each paired with a status code, sent
 * under status-data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evlabex.Network
{
    public class ADItemDownloadStatus
    {
        /// <summary>
        /// 广告ID
        /// </summary>
        [JsonProperty("ad-id")]
        public int AdId { get; set; }

        /// <summary>
        /// 做广告状态(1正在下载 2.下载完毕 3.播放完毕)
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }
    }
    /// <summary>
    /// 广告播放状态上报
    /// </summary>
    public class ADDownloadStatusRequestPackage : RequestPackage

    {
        /// <summary>
        /// The list starts empty, so callers can add entries directly. device-uuid and template-id
        /// come from the base classes and are serialized beside it.
        /// </summary>
        public ADDownloadStatusRequestPackage()
        {
            StatusData = new List<ADItemDownloadStatus>();
        }

        /// <summary>
        /// 状态数据
        /// </summary>
        [JsonProperty("status-data")]
        public List<ADItemDownloadStatus> StatusData { get; set; }
    }
}
