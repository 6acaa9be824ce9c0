// Stand-in for the browser host lanrilin.exe, whose embedded browser binds SQLitePlugin and lets the page's
// script call it with two callbacks. This console program does the host's part and no more:
//   mono lanrilin.exe <database-file> [password]
// then one call a line on standard input: <Method> <argument>.
// In the background it does the host's part with the ad service: it registers the device, fetches the ad list,
// reports status and impressions for the ads, and prints the device commands that arrive over MQTT and the
// machine's network state.
using CefSharp;
using Evlabex.Network;
using Newtonsoft.Json;
using Plugin;
using POS.Config;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Lanrilin
{
    class ConsoleCallback : IJavascriptCallback
    {
        private readonly string name;
        private readonly TaskCompletionSource<bool> printed = new TaskCompletionSource<bool>();

        public ConsoleCallback(string name)
        {
            this.name = name;
        }

        public Task Printed
        {
            get { return printed.Task; }
        }

        /// <summary>
        /// Prints its arguments and completes at once. A CefSharp callback instead runs the page's
        /// script function, and its task ends with that function's response.
        /// </summary>
        public Task ExecuteAsync(params object[] parms)
        {
            Console.WriteLine(name + ": " + string.Join(" ", parms));
            printed.TrySetResult(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing here. In CefSharp, Dispose releases the script function, after which the
        /// callback can no longer be run.
        /// </summary>
        public void Dispose() { }
    }

    class Program
    {
        static TRequest Signed<TRequest>(TRequest request) where TRequest : RequestBase
        {
            request.RequestInfo.AppId = PosConfig.appid;
            request.RequestInfo.AppKey = PosConfig.appkey;
            return request;
        }

        static Task ServeAds()
        {
            RegisterRequest register = Signed(new RegisterRequest());
            register.RequestBody.AppId = PosConfig.appid;
            register.RequestBody.AppKey = PosConfig.appkey;
            register.RequestBody.DeviceName = Environment.MachineName;
            RegisterResponse registered = NetworkCenter.Instance.SendRequest<RegisterRequest, RegisterResponse>(register);
            Console.WriteLine("register: " + registered.Code + " " + registered.Message);
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            if (registered.Code != 0)
            {
                done.SetResult(false);
                return done.Task;
            }

            Console.WriteLine("device " + registered.Body.DeviceUuid + ", command topic " + registered.Body.TopicSubcommand);
            MQTTCore.Instance.Connected += () => Console.WriteLine("mqtt: connected");
            MQTTCore.Instance.PublishReceived += message =>
                Console.WriteLine("command: {0} {1} {2}", message.command, message.message_id, message.data == null ? "" : message.data.ToString(Formatting.None));
            MQTTCore.Instance.Subscribe(registered.Body);

            string uuid = registered.Body.DeviceUuid;
            GetAdsRequest list = Signed(new GetAdsRequest { Uuid = uuid });
            list.RequestBody.DeviceUuid = uuid;
            NetworkCenter.Instance.SendRequest<GetAdsRequest, GetAdsResponse>(list, response =>
            {
                Console.WriteLine("ad list: " + response.Code + " " + response.Message);
                if (response.Code == 0 && response.Body.ADItems != null)
                {
                    ADDownLoadStatusRequest status = Signed(new ADDownLoadStatusRequest { Uuid = uuid });
                    status.RequestBody.DeviceUuid = uuid;
                    foreach (ADItem ad in response.Body.ADItems)
                    {
                        Console.WriteLine("ad {0}: type {1} {2} from {3} to {4}", ad.ID, ad.AdType, ad.Url, ad.StartTime, ad.EndTime);
                        status.RequestBody.StatusData.Add(new ADItemDownloadStatus { AdId = ad.ID, Status = 2 });
                    }
                    ADDownLoadStatusResponse reported = NetworkCenter.Instance.SendRequest<ADDownLoadStatusRequest, ADDownLoadStatusResponse>(status);
                    Console.WriteLine("status report: " + reported.Code + " " + reported.Message);
                    foreach (ADItem ad in response.Body.ADItems)
                    {
                        NetworkCenter.Instance.GetUrlRequest(ad.TrackUrl);
                    }
                }
                done.SetResult(true);
            });
            return done.Task;
        }

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono lanrilin.exe <database-file> [password]");
                return 2;
            }
            SQLitePlugin plugin = new SQLitePlugin();
            plugin.OpenDatabase(args[0], args.Length > 1 ? args[1] : "");
            Console.WriteLine("network: " + NetworkManager.Instance.LocalState);
            NetworkManager.Instance.NetworkChanged += (local, remote) => Console.WriteLine("network changed: " + local + " " + remote);
            Task ads = Task.Run(() => ServeAds());

            Type[] signature = { typeof(string), typeof(IJavascriptCallback), typeof(IJavascriptCallback) };
            List<Task> pending = new List<Task>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new[] { ' ' }, 2);
                MethodInfo method = typeof(SQLitePlugin).GetMethod(parts[0], signature);
                if (method == null)
                {
                    Console.WriteLine("no such call: " + parts[0]);
                    continue;
                }
                ConsoleCallback success = new ConsoleCallback("success");
                ConsoleCallback error = new ConsoleCallback("error");
                pending.Add(Task.WhenAny(success.Printed, error.Printed));
                try
                {
                    object result = method.Invoke(plugin, new object[] { parts.Length > 1 ? parts[1] : "", success, error });
                    Console.WriteLine(method.ReturnType == typeof(void) ? "returned" : "returned: " + result);
                }
                catch (TargetInvocationException ex)
                {
                    Console.WriteLine("threw: " + ex.InnerException.Message);
                }
            }
            pending.Add(ads);
            Task.WaitAll(pending.ToArray());
            MQTTCore.Instance.Dispose();
            return 0;
        }
    }
}
