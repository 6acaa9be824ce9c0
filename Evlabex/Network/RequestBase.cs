/*
 * Base for all server requests: each subclass names its endpoint in ActionParam, and CreateURL
 * joins the base URL, that path and a signed query string.
 */
using Evlabex.Extensions;
using Newtonsoft.Json;
using System;

namespace Evlabex.Network
{
  public abstract class RequestBase
  {
    protected RequestInfoBase _requestInfoBase;

    public RequestBase()
    {
      Uuid = string.Empty;
    }
    public abstract string ActionParam
    {
      get;
    }

    /// <summary>
    /// Each request lazily creates its own ZENLETECRequestInfo unless a subclass overrides this, so
    /// credentials set on one request do not carry over to another.
    /// </summary>
    public virtual RequestInfoBase RequestInfo
    {
      get
      {
        if (_requestInfoBase == null)
        {
          _requestInfoBase = new ZENLETECRequestInfo();
        }
        return _requestInfoBase;
      }
    }

    public virtual string PostContent()
    {
      return string.Format("payload={0}", "{}");
    }

    public string Uuid { get; set; }

    public virtual string RequestBodyJson
    {
      get { return null; }
    }

    public string CreateURL()
    {
        // The base class has no body, so signing falls back to {}, matching the payload={} that
        // its PostContent sends.
        var body = "{}";
        if (!string.IsNullOrWhiteSpace(RequestBodyJson))
        {
            body = RequestBodyJson;
        }
        // ActionParam ends with ?, so the query string follows it directly.
        return string.Format("{0}{1}{2}", RequestInfo.BaseUrl, ActionParam, RequestInfo.CreateURl(body, DateTime.Now.DateTimeToStamp().ToString(), Uuid));
    }

    public string ToJson(object targert)
    {
      return JsonConvert.SerializeObject(targert);
    }

    public string ToJson()
    {
      return JsonConvert.SerializeObject(this);
    }
  }
}
