/*
 * Holds the application's shared settings as public static fields (service URLs, update-check
 * endpoints and app credentials), so any code can read them, or reassign them at runtime since
 * none are readonly.
 */
namespace POS.Config
{
    public class PosConfig
    {
        private const bool is_product = true;
        private const bool is_localhost = false;
        public static string _BACKURL = "";
        public static string _SHOWURL = "";
        /// <summary>
        /// The version check reads an XML document, unlike the other endpoints, which are API
        /// routes or base hosts.
        /// </summary>
        public static string _UPDATEURL = "https://pos-service.example/POS/ver.xml";
        public static string AUTO_UPDATE_URL = "https://pos-service.example/POSAPI/upload/getUpdFlgByUid";
        public static string _ONLINEURL = "http://203.0.113.10:9080";
        public static string appid = "YOUR_APP_ID";
        public static string appkey = "YOUR_APP_KEY";
        public static int slotid = 21817;
        public static string httpUrl = "https://pos-service.example";
    }
}
