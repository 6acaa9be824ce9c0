/*
 * Common request body; adds template-id to the device-uuid from PackageBase.
 */
namespace Evlabex.Network
{
  using Newtonsoft.Json;

  public class RequestPackage : PackageBase
  {
    [JsonProperty("template-id")]
    public int TemplateId { get; set; }
  }
}
