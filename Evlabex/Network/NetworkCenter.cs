/*
 * Sends signed HTTP requests to the ad server and turns the JSON replies into ResponseBase
 * objects. GetRequest builds a POST from the request's signed URL and form body. The callback
 * SendRequest then waits on BeginGetResponse, with AbortOnTimeout enforcing the 10-second limit;
 * the blocking SendRequest calls GetResponse directly. Both pass the reply stream to InitResponse
 * and preset Code to -801, which remains when the reply is blank, unreadable or never arrives.
 * GetUrlRequest is a separate fire-and-forget GET whose reply is only logged.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Evlabex.Logs;

namespace Evlabex.Network
{
    public class NetworkCenter
    {
        private static NetworkCenter instance;
        public static NetworkCenter Instance
        {
            get
            {
                if (instance == null)
                    instance = new NetworkCenter();
                return NetworkCenter.instance;
            }
        }

        /// <summary>
        /// Writes the body synchronously before returning, so the connection is opened here and
        /// send failures throw to the caller. CreateURL runs before PostContent, and both serialize
        /// the same RequestBody, so the signed payload matches the posted one.
        /// </summary>
        private HttpWebRequest GetRequest<TRequest>(TRequest request)
            where TRequest : RequestBase
        {
            string url = request.CreateURL();
            LogManager.WriterNormalLog(string.Format("win客户端发起请求-->HTTP URL:{0}", url));
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "Post";
            webRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            webRequest.Timeout = 10000;
            var requestStream = webRequest.GetRequestStream();
            var body = request.PostContent();
            LogManager.WriterNormalLog(body);
            var bytes = Encoding.UTF8.GetBytes(body);
            if (bytes != null)
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }
            requestStream.Close();
            return webRequest;
        }

        /// <summary>
        /// Reads the whole stream as UTF-8. A non-blank reply replaces responseResult with a newly
        /// deserialized object, so a reply without a code field yields Code 0, not -801. A blank
        /// reply or an exception keeps the passed object with its -801 code and sets Message.
        /// </summary>
        private TResponse InitResponse<TResponse>(Stream streamResponse, TResponse responseResult) where TResponse : ResponseBase, new()
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    streamResponse.CopyTo(ms);
                    var result = Encoding.UTF8.GetString(ms.ToArray());
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        LogManager.WriterNormalLog(string.Format("请求成功服务端回复{0}", result));
                        responseResult = Newtonsoft.Json.JsonConvert.DeserializeObject<TResponse>(result);
                    }
                    else
                    {
                        responseResult.Message = "返回空";
                    }
                }
            }
            catch (Exception exp)
            {
                LogManager.WriterExceptionLog(string.Format("请求失败信息:" + exp.Message));
                responseResult.Message = exp.Message;
            }
            return responseResult;
        }




        /// <summary>
        /// 异步请求不受Timeout约束,超时后中止请求
        /// </summary>
        private void AbortOnTimeout(HttpWebRequest webRequest, IAsyncResult asyncResult)
        {
            // HttpWebRequest.Timeout does not apply to BeginGetResponse, so a one-shot wait on the
            // async handle is registered for Timeout milliseconds, here 10000. If the handle is
            // not signaled by then, Abort makes EndGetResponse throw inside the callback, which
            // then takes its catch path.
            ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, (state, timedOut) =>
            {
                if (timedOut)
                {
                    webRequest.Abort();
                }
            }, null, webRequest.Timeout, true);
        }

        public void SendRequest<TRequest, TResponse>(TRequest request, Action<TResponse> response)

            where TRequest : RequestBase
            where TResponse : ResponseBase, new()
        {
            var responseResult = new TResponse();
            // Client-side failure code; it is kept when the request cannot be sent or times out,
            // or when the reply is blank or unreadable.
            responseResult.Code = -801;


            try
            {
                var webRequest = GetRequest(request);
                var asyncResult = webRequest.BeginGetResponse(result =>
                {
                    // answered keeps response from being called twice: if the caller's callback
                    // itself throws, the catch logs it but does not call back again. The callback
                    // may run on a different thread from the caller.
                    bool answered = false;
                    try
                    {
                        var streamResponse = webRequest.EndGetResponse(result).GetResponseStream();
                        responseResult = InitResponse(streamResponse, responseResult);
                        answered = true;
                        response(responseResult);
                        webRequest.Abort();
                    }
                    catch (Exception exp)
                    {
                        webRequest.Abort();
                        LogManager.WriterExceptionLog(string.Format("请求失败信息:" + exp.Message));
                        responseResult.Message = exp.Message;
                        if (!answered)
                        {
                            response(responseResult);
                        }
                    }
                }, webRequest);
                AbortOnTimeout(webRequest, asyncResult);
            }
            catch (Exception exp)
            {
                responseResult.Message = exp.Message;
                // Synchronous failures, such as an unreachable server in GetRequest, call back on
                // the caller's thread before this method returns.
                response(responseResult);
            }
        }


        /// <summary>
        /// Blocking variant in which GetResponse honours the 10-second Timeout itself. An HTTP
        /// error status throws and comes back as -801 with the exception message. The request is
        /// aborted afterwards whenever it was created.
        /// </summary>
        public TResponse SendRequest<TRequest, TResponse>(TRequest request)
           where TRequest : RequestBase
           where TResponse : ResponseBase, new()
        {
            var responseResult = new TResponse();
            responseResult.Code = -801;
            HttpWebRequest webRequest = null;
            try
            {
                webRequest = GetRequest(request);
                var streamResponse = webRequest.GetResponse().GetResponseStream();
                responseResult = InitResponse(streamResponse, responseResult);
            }
            catch (Exception exp)
            {
                responseResult.Message = exp.Message;
            }
            if (webRequest != null)
            {
                webRequest.Abort();
            }
            return responseResult;
        }

        /// <summary>
        /// Fire-and-forget GET that returns at once. The reply body is only logged, and failures,
        /// including the timeout abort, are logged without reaching the caller.
        /// </summary>
        public void GetUrlRequest(string url)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "Get";
            webRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            webRequest.Timeout = 10000;
            LogManager.WriterExceptionLog(string.Format("调用展现量上报请求接口:{0}", url));
            try
            {
                var asyncResult = webRequest.BeginGetResponse(response =>
                {
                    try
                    {
                        var streamResponse = webRequest.EndGetResponse(response).GetResponseStream();
                        using (var ms = new MemoryStream())
                        {
                            streamResponse.CopyTo(ms);
                            var result = Encoding.UTF8.GetString(ms.ToArray());
                            if (result != null)
                            {
                                LogManager.WriterNormalLog(result);
                            }
                        }
                        webRequest.Abort();
                    }
                    catch (Exception exp)
                    {
                        LogManager.WriterExceptionLog("上报展示记录异常:" + exp.Message);
                    }
                }, webRequest);
                AbortOnTimeout(webRequest, asyncResult);
            }
            catch (Exception exp)
            {
                LogManager.WriterExceptionLog("上报展示记录异常:" + exp.Message);
            }
        }
    }
}
