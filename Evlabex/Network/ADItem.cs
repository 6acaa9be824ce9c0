/*
 * Holds one ad entry from the ad list reply, mapped from hyphenated JSON field names by Json.NET.
 * Start and end times are parsed through DateTimeConverters. DisplayStart and DisplayEnd carry
 * JsonIgnore, so Json.NET neither reads nor writes them and they hold runtime values only.
 */
using Newtonsoft.Json;
using System;


namespace Evlabex.Network
{
    /// <summary>
    /// Fields absent from the reply keep their defaults: 0, false, null, or DateTime.MinValue for
    /// the two times.
    /// </summary>
    public class ADItem
    {
        /// <summary>
        /// 广告ID
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }



        /// <summary>
        /// 广告类型 1视频 2 图片
        /// </summary>
        [JsonProperty("ad-type")]
        public int AdType { get; set; }


        /// <summary>
        /// 是否静音播放
        /// </summary>
        [JsonProperty("mute-play")]
        public bool IsMute { get; set; }


        /// <summary>
        /// 广告视频URL
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }


        /// <summary>
        /// 播放时长(单位:秒)
        /// </summary>
        [JsonProperty("duration")]
        public int Duration { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonProperty("start-time"), JsonConverter(typeof(DateTimeConverters))]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonProperty("end-time"), JsonConverter(typeof(DateTimeConverters))]
        public DateTime EndTime { get; set; }


        /// <summary>
        /// 创意类别 URL HTML File
        /// </summary>
        [JsonProperty("material-type")]
        public string MaterialType { get; set; }

        /// <summary>
        /// 广播位ID
        /// </summary>
        [JsonProperty("slot-id")]
        public int SlotId { get; set; }

        /// <summary>
        /// HTML ==URL地址 HTML==html源代码
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }


        /// <summary>
        /// 播放总次数
        /// </summary>
        [JsonProperty("play-num")]
        public int PlayNum { get; set; }

        /// <summary>
        ///  点击跳转目标页面
        /// </summary>
        [JsonProperty("track-url")]
        public string TrackUrl { get; set; }


        /// <summary>
        /// Has no JsonProperty, so on read Json.NET matches it to a field named TemplateId by name,
        /// ignoring case.
        /// </summary>
        public int TemplateId { get; set; }


        /// <summary>
        /// 是否走rtb
        /// </summary>
        [JsonProperty("rtb")]
        public bool Rtb { get; set; }




        /// <summary>
        /// 广播其实时间
        /// </summary>
        [JsonIgnore]
        public DateTime DisplayStart { get; set; }
        /// <summary>
        /// 广告播放结束时间
        /// </summary>
        [JsonIgnore]
        public DateTime DisplayEnd { get; set; }


        /// <summary>
        /// Also has no attribute, so it is serialized and deserialized under its own name
        /// IsPalying.
        /// </summary>
        public bool IsPalying { get; set; }
    }
}
