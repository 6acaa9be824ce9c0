/*
 * Reply to a status report, carrying only code, message and debug.
 */
namespace Evlabex.Network
{
    public class ADDownLoadStatusResponse : ResponseBase { }
}
