/*
 * Keeps one device connection to an MQTT broker over TLS 1.2 and turns messages on its command
 * topic into MQTTMessage events. Subscribe uses MqttSign to derive the client ID, user name and
 * password from the registration reply, then calls NewConnect. NewConnect replaces any old
 * MqttClient, hooks its events, and calls Connect to log in and subscribe. The first NewConnect
 * also starts a background loop that rebuilds the connection every 10 seconds while IsConnected is
 * false. OS network events only disconnect, so all reconnecting runs through that loop. Dispose
 * sets isDisposed, which ends the loop and stops reconnection.
 */
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Evlabex.Logs;
using uPLibrary.Networking.M2Mqtt.Exceptions;

namespace Evlabex.Network
{
    public class MQTTCore : IDisposable
    {
        public delegate void PublishReceivedDelegate(MQTTMessage message);

        public delegate void ConnectedDelegate();
        /// <summary>
        /// Runs WaiteConnect; it is created unstarted in the constructor and started by the first
        /// NewConnect.
        /// </summary>
        private Task task;
        private bool isDisposed = false;
        /// <summary>
        /// Set true only after Connect gets an accepted CONNACK and subscribes. It is cleared when
        /// Connect fails, when the client is replaced, and when the broker closes the connection.
        /// </summary>
        private bool isconnected = false;
        private MqttClient client;

        /// <summary>
        /// Created lazily on the first read of Instance; the constructor is also public, so other
        /// instances can exist.
        /// </summary>
        private static MQTTCore _instance;
        public static MQTTCore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MQTTCore();
                    LogManager.WriterNormalLog("初始化物联网MQTT");
                }
                return MQTTCore._instance;
            }
        }

        /// <summary>
        /// Subscribes to OS network events before any client exists; while client is null, the
        /// handlers' Disconnect calls do nothing.
        /// </summary>
        public MQTTCore()
        {
            LogManager.WriterNormalLog("监听系统网络状态");
            NetworkChange.NetworkAvailabilityChanged += NetworkChangeNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += NetworkChangeNetworkAddressChanged;
            task = new Task(WaiteConnect);
            LogManager.WriterNormalLog("重连线程初始化完毕");
        }

        /// <summary>
        /// 循环Wait 并检测是否异常退出 检测是否重连
        /// </summary>
        private void WaiteConnect()
        {
            // Sleeps first, so the first retry comes 10 seconds after the loop starts. isDisposed
            // is checked again after the sleep, so a Dispose during the wait prevents a new
            // connection. NewConnect returns at once while BrokerUrl is blank.
            while (!isDisposed)
            {
                System.Threading.Thread.Sleep(10000);
                if (!IsConnected && !isDisposed)
                {
                    NewConnect();
                }
            }
        }

        /// <summary>
        /// 唯一性网卡IP发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChangeNetworkAddressChanged(object sender, EventArgs e)
        {
            // An address change only matters if wininet reports no connection; the client is then
            // dropped and the rebuild is left to WaiteConnect.
            bool isConnet = Internet.IsConnectInternet();
            if (!isConnet)
            {
                Disconnect();
            }

        }

        /// <summary>
        /// 确认网络状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChangeNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Even when the OS says a network is available, wininet is asked again, and the client
            // is dropped unless it confirms a connection.
            if (e.IsAvailable)
            {
                bool isConnet = Internet.IsConnectInternet();
                if (!isConnet)
                {
                    Disconnect();
                }
            }
            else
            {
                Disconnect();
            }
        }

        private bool IsConnected
        {
            get
            {
                // All three must hold: the library reports the socket connected and its threads
                // running, and Connect has finished, including the subscribe.
                if (client == null)
                    return false;
                if (client.IsConnected && client.IsRunning && isconnected == true)
                    return true;
                return false;
            }

        }

        /// <summary>
        /// MQTT 订阅地址
        /// </summary>
        private string BrokerUrl { get; set; }

        private string ClientId { get; set; }
        private string UserName { get; set; }
        private string Password { get; set; }
        private string CommandTopic { get; set; }

        public event PublishReceivedDelegate PublishReceived;
        public event ConnectedDelegate Connected;

        /// <summary>
        /// 开始连接
        /// </summary>
        /// <returns></returns>
        private bool Connect()
        {
            try
            {
                // Logs in with clean session off and a 60-second keep-alive. A CONNACK code of 0
                // means accepted; any other code returns false without subscribing. topics is kept
                // for Unsubscribe and Dispose, and the subscription uses QoS 1. Connected is
                // raised on whichever thread called NewConnect: the caller of Subscribe or the
                // reconnect task.
                byte code = client.Connect(ClientId, UserName, Password, false, 60);
                if (code != 0)
                {
                    LogManager.WriterNormalLog("未能连接到MQTT");
                    return false;
                }
                topics = new string[] { CommandTopic };
                client.Subscribe(topics, new byte[] { 1 });
                LogManager.WriterNormalLog("设备连接物联网成功");
                isconnected = true;
                if (Connected != null)
                {
                    Connected();
                }
            }
            catch (Exception exp)
            {
                isconnected = false;
                // After Dispose a failed connect is not logged.
                if (isDisposed)
                {
                    return false;
                }
                LogManager.WriterNormalLog("连接物联网失败:" + exp.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 添加认证授权
        /// </summary>
        /// <param name="config"></param>
        public void Subscribe(RegisterResponsePackage config)
        {
            // Despite its name, this does not subscribe by itself. It stores the credentials and a
            // broker URL built from the product key, then connects; Connect subscribes to
            // TopicSubcommand.
            MqttSign mSign = new MqttSign();
            mSign.calculate(config.TopicProductkey, config.DeviceUuid, config.DeviceSecret);
            BrokerUrl = string.Format("ssl://{0}.iot-as-mqtt.cn-shanghai.aliyuncs.com:1883", config.TopicProductkey);
            ClientId = mSign.getClientid();
            UserName = mSign.getUsername();
            Password = mSign.getPassword();
            CommandTopic = config.TopicSubcommand;
            LogManager.WriterNormalLog("开始新的连接");
            NewConnect();
            LogManager.WriterNormalLog("连接执行完毕");
        }

        string[] topics;


        /// <summary>
        /// 取消订阅
        /// </summary>
        public void Unsubscribe()
        {
            if (client != null)
            {
                client.Unsubscribe(topics);
            }
        }

        /// <summary>
        /// 断开MQTT连接
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (client != null)
                {
                    client.Disconnect();
                }
            }
            catch (Exception exp)
            {
                LogManager.WriterExceptionLog("Disconnect发生异常:" + exp.Message);
            }
        }
        /// <summary>
        /// 重新题连MQTT
        /// </summary>
        private void NewConnect()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(BrokerUrl))
                {
                    return;
                }
                // Handlers are detached before the old client is disconnected, so its
                // ConnectionClosed or late messages no longer reach this object. isconnected is
                // cleared first so IsConnected reads false during the swap.
                if (client != null)
                {
                    client.MqttMsgPublishReceived -= ClientMqttMsgPublishReceived;
                    client.MqttMsgUnsubscribed -= ClientMqttMsgUnsubscribed;
                    client.MqttMsgSubscribed -= ClientMqttMsgSubscribed;
                    client.ConnectionClosed -= ClientConnectionClosed;
                    isconnected = false;
                    Disconnect();
                    client = null;
                }
                // An ssl: URL is split with Uri into host and port for a TLS 1.2 client, passing
                // no CA or client certificate; any other string goes to the constructor as is. The
                // URL built by Subscribe always takes the ssl branch, on port 1883.
                if (BrokerUrl.StartsWith("ssl:"))
                {
                    var url = new Uri(BrokerUrl);
                    client = new MqttClient(url.Host, url.Port, true, null, null, MqttSslProtocols.TLSv1_2);
                }
                else
                {
                    client = new MqttClient(BrokerUrl);
                }
                client.MqttMsgPublishReceived += ClientMqttMsgPublishReceived;
                client.MqttMsgUnsubscribed += ClientMqttMsgUnsubscribed;
                client.MqttMsgSubscribed += ClientMqttMsgSubscribed;
                client.ConnectionClosed += ClientConnectionClosed;
                Connect();

            }
            catch (Exception exp)
            {
                LogManager.WriterExceptionLog("Reconnect:" + exp.Message);
            }
            finally
            {
                // Runs even after the early return for a blank BrokerUrl. The loop task is started
                // only once, since later calls made from inside the loop see it Running.
                if (task.Status != TaskStatus.Running)
                {
                    task.Start();
                }
            }
        }

        /// <summary>
        /// MQTT服务端关闭链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientConnectionClosed(object sender, EventArgs e)
        {
            #region 极端的时候会出现连接断开 但是如果依然是重连统一在WaiteConnect中进行
            // Only clears the flag and logs; the actual reconnect waits for the next WaiteConnect
            // pass, up to 10 seconds later.
            isconnected = false;
            if (!isDisposed)
            {
                LogManager.WriterNormalLog("MQTT连接中断,尝试重连");
                bool isValid = Internet.IsConnectInternet();
                if (!isValid)
                {
                    LogManager.WriterNormalLog("链接中断--没有网络");
                }
            }
            else
            {
                LogManager.WriterNormalLog("MQTT连接中断, 程序已经退出,不进行重连");
            }
            #endregion
        }

        /// <summary>
        /// 消息分发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientMqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            // The payload is decoded as UTF-8 and parsed as MQTTMessage, and malformed JSON is
            // logged and dropped. Only messages with a non-blank command reach PublishReceived,
            // which is raised on the thread the library uses for its events.
            string message = System.Text.Encoding.UTF8.GetString(e.Message);
            LogManager.WriterNormalLog("Received = " + message + " on topic =" + e.Topic);
            MQTTMessage mqttMessage;
            try
            {
                mqttMessage = JsonConvert.DeserializeObject<MQTTMessage>(message);
            }
            catch (JsonException exp)
            {
                LogManager.WriterExceptionLog("消息格式错误:" + exp.Message);
                return;
            }
            if (mqttMessage != null && !string.IsNullOrWhiteSpace(mqttMessage.command))
            {
                if (PublishReceived != null)
                {
                    PublishReceived(mqttMessage);
                }
            }
        }

        private void ClientMqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {
            LogManager.WriterNormalLog("Unsubscribed for id = " + e.MessageId);
        }


        private void ClientMqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            LogManager.WriterNormalLog("Subscribed for id = " + e.MessageId);
        }

        public void Dispose()
        {
            // Set first so the loop ends after its current sleep, and a ConnectionClosed caused by
            // the disconnect below only logs. Handlers are detached before Unsubscribe and
            // Disconnect; any exception there is logged and leaves client as it was.
            isDisposed = true;
            NetworkChange.NetworkAvailabilityChanged -= NetworkChangeNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= NetworkChangeNetworkAddressChanged;
            if (client != null)
            {
                try
                {
                    client.MqttMsgPublishReceived -= ClientMqttMsgPublishReceived;
                    client.MqttMsgUnsubscribed -= ClientMqttMsgUnsubscribed;
                    client.ConnectionClosed -= ClientConnectionClosed;
                    client.MqttMsgSubscribed -= ClientMqttMsgSubscribed;
                    client.Unsubscribe(topics);
                    client.Disconnect();
                    client = null;
                }
                catch (Exception exp)
                {
                    LogManager.WriterExceptionLog(exp.Message);
                }
            }
        }
    }
}
