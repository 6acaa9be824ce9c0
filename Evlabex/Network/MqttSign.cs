/*
 * Derives the three MQTT login values from a product key, device name and device secret. calculate
 * takes one millisecond timestamp and puts it into both the signed string and the client ID, since
 * the two must match. The password is the HMAC-SHA256 of that string keyed by the secret.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Evlabex.Network
{
    // 加密辅助类
    internal class CryptoUtil
    {
        /// <summary>
        /// Hex-encodes the HMAC-SHA256 of the UTF-8 text under the UTF-8 key. BitConverter gives
        /// dash-separated uppercase pairs, so removing the dashes leaves 64 uppercase hex
        /// characters.
        /// </summary>
        public static string hmacSha256(String plainText, String key)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(plainText);
            HMACSHA256 mac = new HMACSHA256(encoding.GetBytes(key));
            return BitConverter.ToString(mac.ComputeHash(bytes)).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Mqtt连接初始化信息
    /// </summary>
    public class MqttSign
    {
        // 需要在MQTT connect时传入的参数为 productKey deviceName timestamp，根据以下生成规则生产clientId，username，password
        private String username = "";
        private String password = "";
        private String clientid = "";


        /// <summary>
        /// 获取用户名
        /// </summary>
        /// <returns></returns>
        public String getUsername()
        {
            return this.username;
        }

        public String getPassword()
        {
            return this.password;
        }


        public String getClientid()
        {
            return this.clientid;
        }

        /// <summary>
        /// Returns false and leaves all three values unchanged if any argument is null. For
        /// productKey pk and deviceName dev, the user name is dev&amp;pk and the client ID begins
        /// pk.dev|timestamp= followed by the timestamp used in the password.
        /// </summary>
        public bool calculate(String productKey, String deviceName, String deviceSecret)
        {
            if (productKey == null || deviceName == null || deviceSecret == null)
            {
                return false;
            }

            // username的值为：deviceName&productKey
            this.username = deviceName + '&' + productKey;


            // Milliseconds since the Unix epoch, taken from UtcNow and rounded to a whole number
            // by Convert.ToInt64.
            DateTime start = new DateTime(1970, 1, 1);
            String timestamp = Convert.ToInt64(
                    (DateTime.UtcNow - start).TotalMilliseconds
                ).ToString();

            // password是根据以下公式得出
            // 1. 待签名字符串格式为（不包括min和max字符，参加的MQTT的参数列表为productKey、deviceName、timestamp）
            // clientIdproductKey.deviceNamedeviceNameproductKeyproductKeytimestamptimestamp
            String string2sign = "clientId"
                    + productKey + '.' + deviceName
                    + "deviceName"
                    + deviceName
                    + "productKey"
                    + productKey
                    + "timestamp"
                    + timestamp;

            // 2. 采用hamc_sha256加签，签名密钥为： deviceSecret
            this.password = CryptoUtil.hmacSha256(string2sign, deviceSecret);

            // clientid的格式为：
            // deviceId|timestamp=xxx,_v=myclient-1.0.0,securemode=2,signmethod=hmacsha256|
            // timestamp的值需要与password和username中使用的一致
            this.clientid = productKey + '.' + deviceName + "|timestamp=" + timestamp
                    + ",_v=paho-c#-1.0.0,securemode=2,signmethod=hmacsha256|";

            return true;
        }
    }
}
