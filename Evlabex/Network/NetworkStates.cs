namespace Evlabex.Network
{
    /// <summary>
    /// 本地网络状态
    /// </summary>
    public enum NetworkStates
    {
        NoNetwork,
        Nomarl
    }

    /// <summary>
    /// 远端连接状态
    /// </summary>
    public enum ConnectStates
    {
        NoConnect
    }
}
