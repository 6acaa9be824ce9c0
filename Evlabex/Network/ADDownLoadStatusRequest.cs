/*
 * Request that posts ad download and play status reports to the status endpoint.
 */
namespace Evlabex.Network
{
    public class ADDownLoadStatusRequest : RequestBase<ADDownloadStatusRequestPackage>
    {
        public override string ActionParam
        {
            get
            {
                return "/ad/download/status.shtml?";
            }
        }
    }
}
