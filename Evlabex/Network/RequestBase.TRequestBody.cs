/*
 * Request carrying a typed body that is created on construction and serialized both for signing
 * and for the POST.
 */
using Newtonsoft.Json;
using System.Net;

namespace Evlabex.Network
{
  public abstract class RequestBase<TRequestBody> : RequestBase
      where TRequestBody : new()
  {
    public TRequestBody RequestBody { get; set; }

    public RequestBase()
      : base()
    {
      RequestBody = new TRequestBody();
    }

    public override string RequestBodyJson
    {
      get { return ToJson(RequestBody); }
    }
    /// <summary>
    /// The JSON is URL-encoded into a form field, so an empty object goes out as payload=%7B%7D.
    /// </summary>
    public override string PostContent()
    {
      return string.Format("payload={0}", WebUtility.UrlEncode(ToJson(RequestBody)));
    }
  }
}
