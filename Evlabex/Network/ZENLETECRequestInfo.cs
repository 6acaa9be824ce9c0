/*
 * Default RequestInfo, supplying the server base URL, a settable app ID and key, and a fixed
 * version.
 */
using System;

namespace Evlabex.Network
{
    public class ZENLETECRequestInfo : RequestInfoBase
    {
        const string url = "https://{0}.adserver.example";

        /// <summary>
        /// Fills the host template with a fixed subdomain, so every request goes to the same
        /// server.
        /// </summary>
        public override string BaseUrl
        {
            get
            {
                return string.Format(url, "api7");
            }
        }

        string appid = "YOUR_APP_ID";
        /// <summary>
        /// AppId and AppKey are per-instance fields, so a value set here affects only the request
        /// that owns this object.
        /// </summary>
        public override string AppId
        {
            get
            {
                return appid;
            }

            set
            {
                appid = value;
            }
        }
        string appkey = "";
        public override string AppKey
        {
            get
            {
                return appkey;
            }

            set
            {
                appkey = value;
            }
        }
        string version = "0.1";

        public override string Version
        {
            get
            {
                return version;
            }
        }
    }
}
