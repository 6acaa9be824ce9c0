/*
 * Builds a request's signed query string from the base URL, app ID, app key and version that a
 * subclass supplies.
 */
using Evlabex.Extensions;
using System;


namespace Evlabex.Network
{
    public abstract class RequestInfoBase
    {
        public abstract string BaseUrl { get; }
        public abstract string AppId { get; set; }
        public abstract string AppKey { get; set; }
        public abstract string Version { get; }

        /// <summary>
        /// Signs with GetMd5Hash over all parameters in alphabetical key order, including appkey
        /// and payload, neither of which appears in the URL.
        /// </summary>
        private string CreateSign(string payload, string sequence, string timestamp, string uuid)
        {
            return string.Format("appid={0}&appkey={1}&payload={2}&sequence={3}&timestamp={4}&uuid={5}&version={6}", AppId, AppKey, payload, sequence, timestamp, uuid, Version).GetMd5Hash();
        }
        public string CreateURl(string payload, string sequence, string uuid = "")
        {
            // One timestamp feeds both the sign and the URL, so they always agree. EscapeUriString
            // escapes characters such as spaces but leaves & and = intact.
            string timestamp = DateTime.Now.GetTimestamp();
            var sign = CreateSign(payload, sequence, timestamp, uuid);
            return Uri.EscapeUriString(string.Format("appid={0}&sequence={1}&timestamp={2}&uuid={3}&version={4}&sign={5}", AppId, sequence, timestamp, uuid, Version, sign));
        }
    }
}
