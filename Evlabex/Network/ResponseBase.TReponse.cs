/*
 * Reply with a typed payload, pre-created so Body is non-null when the reply omits payload.
 */
namespace Evlabex.Network
{
  using Newtonsoft.Json;

  public class ResponseBase<TReponse> : ResponseBase where TReponse : new()
  {
    [JsonProperty("payload")]
    public TReponse Body { get; set; }

    public ResponseBase()
      : base()
    {
      Body = new TReponse();
    }
  }
}
