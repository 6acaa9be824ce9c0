/*
 * Reply to the ad list request; its payload is GetAdsResponsePackage.
 */
namespace Evlabex.Network
{
  public class GetAdsResponse : ResponseBase<GetAdsResponsePackage>
  {
  }
}
