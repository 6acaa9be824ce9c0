/*
 * Drives the MQTT client core and its signing helper against a local broker, and checks network
 * state against the kernel's interface files. The main test subscribes with device credentials and
 * sends messages in through a command-line publisher. Whatever the core raises goes into a
 * blocking queue, which the retry helper drains. The test then checks the broker's connection log,
 * that malformed messages are skipped, and that delivery resumes after the broker process is
 * killed. The sign test recomputes the HMAC password itself and compares.
 */
using Evlabex.Network;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Needs the broker stand-in: run under stubs/broker.sh with the product key "testproduct".
    /// </summary>
    public class MqttTests
    {
        private const string Topic = "/testproduct/device-1/user/command";
        /// <summary>
        /// Filled by the PublishReceived handler and drained by PublishUntilReceived; the blocking
        /// collection lets the test wait with a timeout until the handler adds a message.
        /// </summary>
        private readonly BlockingCollection<MQTTMessage> received = new BlockingCollection<MQTTMessage>();

        private static void Publish(string message)
        {
            // Sends one message at QoS 1 to port 1884 and waits for the publisher to exit, so
            // successive calls are published one after another.
            Process publisher = Process.Start(new ProcessStartInfo("mosquitto_pub", "-p 1884 -q 1 -t " + Topic + " -m '" + message + "'") { UseShellExecute = false });
            publisher.WaitForExit();
        }

        /// <summary>
        /// Publishes until a message arrives, since the subscription may not stand yet; returns that message.
        /// </summary>
        private MQTTMessage PublishUntilReceived(string message)
        {
            MQTTMessage arrived;
            // Up to 15 rounds of publishing and then waiting 2 seconds, so about 30 seconds at
            // most before the TimeoutException.
            for (int tries = 0; tries < 15; tries++)
            {
                Publish(message);
                if (received.TryTake(out arrived, 2000))
                {
                    return arrived;
                }
            }
            throw new TimeoutException("no command arrived");
        }

        [Fact]
        public void CommandsArriveAndArriveAgainAfterTheBrokerDrops()
        {
            int connects = 0;
            using (MQTTCore core = new MQTTCore())
            {
                // Counts connections; it must still be 1 after the skipped messages below, so
                // skipping a message must not cause a reconnect.
                core.Connected += () => connects++;
                core.PublishReceived += message => received.Add(message);
                core.Subscribe(new RegisterResponsePackage { TopicProductkey = "testproduct", DeviceUuid = "device-1", DeviceSecret = "s3cret", TopicSubcommand = Topic });

                MQTTMessage first = PublishUntilReceived("{\"device-uuid\":\"device-1\",\"message-id\":\"m1\",\"command\":\"play\",\"data\":{\"ad\":101}}");
                Assert.Equal(1, connects);
                Assert.Equal("play", first.command);
                Assert.Equal("m1", first.message_id);
                Assert.Equal(101, (int)first.data["ad"]);
                // The broker's log must show the signed client id in the MqttSign format and, in
                // the parentheses, the username device-1&testproduct with the listed connect
                // settings.
                Assert.Matches(@"as testproduct\.device-1\|timestamp=\d+,_v=paho-c#-1\.0\.0,securemode=2,signmethod=hmacsha256\| \(p2, c0, k60, u'device-1&testproduct'\)",
                    File.ReadAllText(Environment.GetEnvironmentVariable("BROKER_LOG")));

                // Neither message may reach the queue: one has no command and the other is not
                // JSON, so the next take has to yield m3.
                Publish("{\"message-id\":\"m2\",\"data\":{}}");
                Publish("stop now");
                Assert.Equal("m3", PublishUntilReceived("{\"message-id\":\"m3\",\"command\":\"stop\"}").message_id);
                Assert.Equal(1, connects);

                // Kills the broker by the pid in its pid file; m4 can then only arrive if the core
                // gets a new connection and subscription.
                Process.GetProcessById(int.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("BROKER_PID_FILE")))).Kill();
                Assert.Equal("m4", PublishUntilReceived("{\"message-id\":\"m4\",\"command\":\"play\"}").message_id);
            }
        }

        [Fact]
        public void LocalStateFollowsTheInterfaces()
        {
            // An interface counts as up when flag bit 0x1 is set, bit 0x8 is clear and operstate
            // is up or unknown; any such interface means LocalState must be Nomarl, none means
            // NoNetwork.
            bool up = Directory.GetDirectories("/sys/class/net").Any(device =>
            {
                int flags = Convert.ToInt32(File.ReadAllText(Path.Combine(device, "flags")).Trim(), 16);
                string state = File.ReadAllText(Path.Combine(device, "operstate")).Trim();
                return (flags & 0x1) != 0 && (flags & 0x8) == 0 && (state == "up" || state == "unknown");
            });

            Assert.Equal(up ? NetworkStates.Nomarl : NetworkStates.NoNetwork, NetworkManager.Instance.LocalState);
        }

        [Fact]
        public void MqttSignFollowsTheDocumentedRule()
        {
            MqttSign sign = new MqttSign();
            // A null device name makes calculate fail and leaves getPassword returning an empty
            // string.
            Assert.False(sign.calculate("pk", null, "secret"));
            Assert.Equal("", sign.getPassword());

            Assert.True(sign.calculate("pk", "dev", "secret"));

            Assert.Equal("dev&pk", sign.getUsername());
            // The client id is product key, a dot and the device name, then the timestamp and
            // fixed signing options between bars; the captured timestamp feeds the check below.
            Match clientId = Regex.Match(sign.getClientid(), @"^pk\.dev\|timestamp=(\d+),_v=paho-c#-1\.0\.0,securemode=2,signmethod=hmacsha256\|$");
            Assert.True(clientId.Success);
            using (HMACSHA256 mac = new HMACSHA256(Encoding.UTF8.GetBytes("secret")))
            {
                // The signed text joins the names clientId, deviceName, productKey and timestamp
                // with their values; for timestamp 123 it is
                // clientIdpk.devdeviceNamedevproductKeypktimestamp123, and the password is the
                // 64-character uppercase hex of its HMAC-SHA256 keyed by the secret.
                byte[] hash = mac.ComputeHash(Encoding.UTF8.GetBytes("clientIdpk.devdeviceNamedevproductKeypktimestamp" + clientId.Groups[1].Value));
                Assert.Equal(string.Concat(hash.Select(b => b.ToString("X2"))), sign.getPassword());
            }
        }
    }
}
