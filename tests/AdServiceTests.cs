/*
 * Integration tests for the request classes, run against the Python ad-service stub. The shared
 * fixture starts the stub, learns its port from its listening line, and points the process-wide
 * WebRequest.DefaultWebProxy at it. It also queues every line the stub prints, so tests can check
 * what the service received through WaitFor. xUnit builds one fixture for the whole class, so the
 * test that swaps the proxy must put it back.
 */
using Evlabex.Network;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts stubs/adservice.py and points the requests at it as their proxy.
    /// </summary>
    public class AdService : IDisposable
    {
        public const string AppKey = "test-app-key";
        /// <summary>
        /// Resolved once, when the type is first used, by walking up from the test binary's folder
        /// until stubs/adservice.py exists; the stub is run with that folder as its working
        /// directory.
        /// </summary>
        public static readonly string Root = FindRoot();
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public AdService()
        {
            // -u makes Python unbuffered, so each line reaches the redirected output as soon as it
            // is printed and WaitFor can see it.
            process = Process.Start(new ProcessStartInfo("python3", "-u stubs/adservice.py --appkey " + AppKey + " --ads stubs/ads.json")
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Data is null when the output closes, so only real lines are queued.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Blocks until the stub announces its port, which is the second space-separated word
            // of the listening line.
            string port = WaitFor(line => line.StartsWith("listening")).Split(' ')[1];
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        private static string FindRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", "adservice.py")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        public string WaitFor(Func<string, bool> match)
        {
            string line;
            // Each TryTake waits up to 10 seconds. Lines that don't match are consumed and
            // dropped, so later calls never see them, and the method throws only after 10 quiet
            // seconds.
            while (lines.TryTake(out line, 10000))
            {
                if (match(line))
                {
                    return line;
                }
            }
            throw new TimeoutException("the ad service printed no such line");
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class AdServiceTests : IClassFixture<AdService>
    {
        private readonly AdService service;

        public AdServiceTests(AdService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Sets only the app key; AppId keeps the request's default, which
        /// RegisterGetsDeviceIdentity copies into the body.
        /// </summary>
        private static TRequest Signed<TRequest>(TRequest request) where TRequest : RequestBase
        {
            request.RequestInfo.AppKey = AdService.AppKey;
            return request;
        }

        [Fact]
        public void RegisterGetsDeviceIdentity()
        {
            RegisterRequest request = Signed(new RegisterRequest());
            request.RequestBody.AppId = request.RequestInfo.AppId;
            request.RequestBody.DeviceName = "till-1";

            RegisterResponse response = NetworkCenter.Instance.SendRequest<RegisterRequest, RegisterResponse>(request);

            Assert.Equal(0, response.Code);
            Assert.Equal(32, response.Body.DeviceUuid.Length);
            Assert.NotEmpty(response.Body.DeviceSecret);
            Assert.Equal("yourappid", response.Body.TopicProductkey);
            Assert.Equal("/" + response.Body.TopicProductkey + "/" + response.Body.DeviceUuid + "/user/command", response.Body.TopicSubcommand);

            // A second registration, with spaces, plus, ampersand and percent in the name, must
            // still be accepted with code 0.
            request.RequestBody.DeviceName = "till 1+2 & 100%";
            Assert.Equal(0, NetworkCenter.Instance.SendRequest<RegisterRequest, RegisterResponse>(request).Code);
        }

        [Fact]
        public async Task AdListArrivesThroughTheCallback()
        {
            TaskCompletionSource<GetAdsResponse> received = new TaskCompletionSource<GetAdsResponse>();
            GetAdsRequest request = Signed(new GetAdsRequest { Uuid = "device-1" });

            // This overload hands the response to a callback, so the test waits on the
            // TaskCompletionSource and gives up after 10 seconds through WhenAny.
            NetworkCenter.Instance.SendRequest<GetAdsRequest, GetAdsResponse>(request, response => received.SetResult(response));

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
            GetAdsResponse ads = await received.Task;
            Assert.Equal(0, ads.Code);
            Assert.Equal(new[] { 101, 102 }, ads.Body.ADItems.Select(ad => ad.ID));
            // ToUniversalTime keeps the check independent of whatever Kind the deserialized time
            // has.
            Assert.Equal(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), ads.Body.ADItems[0].StartTime.ToUniversalTime());
            Assert.Equal(new DateTime(2027, 1, 2, 0, 0, 0, DateTimeKind.Utc), ads.Body.ADItems[1].EndTime.ToUniversalTime());
            Assert.Equal("http://track.adserver.example/imp?ad=102", ads.Body.ADItems[1].TrackUrl);

            // Round-trips an ADItem through Json.NET. The start time must be written as a
            // millisecond number, and the end time must read back equal.
            string json = JsonConvert.SerializeObject(ads.Body.ADItems[0]);
            Assert.Contains("\"start-time\":1796083200000,", json);
            Assert.Equal(ads.Body.ADItems[0].EndTime, JsonConvert.DeserializeObject<ADItem>(json).EndTime);
            DateTime time = new DateTime(2026, 12, 15, 9, 30, 0);
            // The string converter writes ToString text and reads it with Parse; a whole-second
            // local time must survive the trip in the test culture.
            Assert.Equal(time, JsonConvert.DeserializeObject<DateTime>(JsonConvert.SerializeObject(time, new DateTimeSringConverters()), new DateTimeSringConverters()));
        }

        [Fact]
        public void StatusReportReachesTheService()
        {
            ADDownLoadStatusRequest request = Signed(new ADDownLoadStatusRequest { Uuid = "device-2" });
            request.RequestBody.StatusData.Add(new ADItemDownloadStatus { AdId = 101, Status = 2 });
            request.RequestBody.StatusData.Add(new ADItemDownloadStatus { AdId = 102, Status = 3 });

            Assert.Equal(0, NetworkCenter.Instance.SendRequest<ADDownLoadStatusRequest, ADDownLoadStatusResponse>(request).Code);
            // The stub prints the received status list on a line naming the device uuid, so
            // matching on device-2 picks out this test's report.
            Assert.Contains("[{\"ad-id\": 101, \"status\": 2}, {\"ad-id\": 102, \"status\": 3}]", service.WaitFor(line => line.Contains("device-2")));
        }

        [Fact]
        public void ImpressionIsAGetOfTheTrackUrl()
        {
            string[] urls = { "http://track.adserver.example/imp?ad=7", "http://track.adserver.example/imp?ad=8", "http://track.adserver.example/imp?ad=9" };
            foreach (string url in urls)
            {
                NetworkCenter.Instance.GetUrlRequest(url);
            }

            var received = new HashSet<string>();
            // Impressions may arrive in any order, so matching GET lines are gathered in a set
            // until there are as many as URLs. Each URL's path and query must then appear in one
            // of them.
            while (received.Count < urls.Length)
            {
                received.Add(service.WaitFor(line => line.Contains("\"GET\"") && line.Contains("imp?ad=")));
            }
            Assert.All(urls, url => Assert.Contains(received, line => line.Contains(new Uri(url).PathAndQuery)));
        }

        [Fact]
        public void SignIsTheMd5OfTheDocumentedString()
        {
            GetAdsRequest request = new GetAdsRequest { Uuid = "u-1" };
            request.RequestInfo.AppKey = "k";
            // Only TemplateId is set on the body, so the payload carries device-uuid as null.
            request.RequestBody.TemplateId = 4;

            // Builds the URL without sending it. The sign is recomputed as lowercase-hex MD5 of
            // the UTF-8 parameter string laid out below, with sequence and timestamp read back
            // from the URL because they change per call.
            Uri url = new Uri(request.CreateURL());

            var query = HttpUtility.ParseQueryString(url.Query);
            string signed = string.Format("appid=YOUR_APP_ID&appkey=k&payload={{\"template-id\":4,\"device-uuid\":null}}&sequence={0}&timestamp={1}&uuid=u-1&version=0.1", query["sequence"], query["timestamp"]);
            using (MD5 md5 = MD5.Create())
            {
                string expected = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(signed)).Select(b => b.ToString("x2")));
                Assert.Equal(expected, query["sign"]);
            }
            Assert.Equal("https://api7.adserver.example/ad/list.shtml", url.GetLeftPart(UriPartial.Path));
        }

        [Fact]
        public void UnreachableServiceGivesCode801()
        {
            // Binding port 0 gets a free port; stopping the listener leaves that port closed, so
            // the proxy address refuses connections.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // The default proxy is process-wide and set by the fixture, so it is restored in
            // finally for the tests that follow.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                RegisterResponse response = NetworkCenter.Instance.SendRequest<RegisterRequest, RegisterResponse>(new RegisterRequest());
                Assert.Equal(-801, response.Code);
                Assert.False(string.IsNullOrEmpty(response.Message));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
