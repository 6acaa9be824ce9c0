/*
 * Extension helpers that turn a DateTime into a count since the Unix epoch and a string into its
 * MD5 digest. Each call works only on its input and the fixed UTC epoch.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Evlabex.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unix时间(毫秒),用作请求序号
        /// </summary>
        public static long DateTimeToStamp(this DateTime time)
        {
            // ToUniversalTime first makes the same instant give the same count whatever its Kind,
            // with Unspecified taken as local. The cast truncates, so 1.9 ms after the epoch gives
            // 1.
            return (long)(time.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Unix时间(秒)
        /// </summary>
        public static string GetTimestamp(this DateTime time)
        {
            return ((long)(time.ToUniversalTime() - epoch).TotalSeconds).ToString();
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// UTF-8字节的MD5,小写十六进制
        /// </summary>
        public static string GetMd5Hash(this string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
