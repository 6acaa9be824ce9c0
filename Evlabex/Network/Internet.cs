/*
 * Asks Windows, through wininet's InternetGetConnectedState, whether the machine reports an
 * internet connection; both arguments are passed as 0.
 */
namespace Evlabex.Network
{
    using System.Runtime.InteropServices;

    public class Internet
    {
        [DllImport("wininet.dll")]
        //返回true为联网，返回false为未联网
        private extern static bool InternetGetConnectedState(int flags, int reserved);


        //测试是否联网的方法
        public static bool IsConnectInternet()
        {
            return InternetGetConnectedState(0, 0);
        }
    }
}
