/*
 * Request for the ad list, sent with a bare RequestPackage body.
 */
namespace Evlabex.Network
{
    public class GetAdsRequest : RequestBase<RequestPackage>
    {
        public override string ActionParam
        {
            get
            {
                return "/ad/list.shtml?";
            }
        }
    }
}
