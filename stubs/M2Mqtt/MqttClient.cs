// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), which is not served here: a small MQTT 3.1.1
// client over TCP or TLS, with only the members that MQTTCore uses. It receives PUBLISH at QoS 0 and 1.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        /// <summary>
        /// M2Mqtt's MqttMsgPublishEventArgs also carries QosLevel, DupFlag and Retain; this stub
        /// passes only the topic and payload.
        /// </summary>
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        /// <summary>
        /// M2Mqtt's subscribed arguments also hold the granted QoS levels; this stub keeps only the
        /// message id.
        /// </summary>
        public MqttMsgSubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; private set; }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public MqttMsgUnsubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; private set; }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    public class MqttConnectionException : Exception
    {
        public MqttConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        TLSv1_2
    }

    public class MqttClient
    {
        private const int MqttPort = 1883;
        private readonly string host;
        private readonly int port;
        private readonly bool secure;
        private readonly object writeLock = new object();
        private TcpClient tcp;
        private Stream stream;
        private Thread receiver;
        private Timer pingTimer;
        private int connected;
        private int lastId;

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;
        public event EventHandler ConnectionClosed;

        public MqttClient(string brokerHostName)
            : this(brokerHostName, MqttPort, false, null, null, MqttSslProtocols.TLSv1_2) { }

        /// <summary>
        /// secure: TLS 1.2, the server's certificate checked against the system's trusted authorities.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            // caCert and clientCert are ignored in this stub, so no client certificate is offered,
            // whereas M2Mqtt passes clientCert to the TLS handshake.
            host = brokerHostName;
            port = brokerPort;
            this.secure = secure;
        }

        public bool IsConnected
        {
            get { return connected == 1; }
        }

        public bool IsRunning
        {
            get { return receiver != null && receiver.IsAlive; }
        }

        /// <summary>
        /// Returns the CONNACK return code: 0 when the broker accepted the connection.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            try
            {
                tcp = new TcpClient(host, port);
                stream = tcp.GetStream();
                if (secure)
                {
                    SslStream ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
                    stream = ssl;
                }
                MemoryStream body = new MemoryStream();
                WriteString(body, "MQTT");
                body.WriteByte(4);
                body.WriteByte((byte)((username != null ? 0x80 : 0) | (password != null ? 0x40 : 0) | (cleanSession ? 0x02 : 0)));
                WriteId(body, keepAlivePeriod);
                WriteString(body, clientId);
                if (username != null)
                {
                    WriteString(body, username);
                }
                if (password != null)
                {
                    WriteString(body, password);
                }
                Send(0x10, body);
                int type;
                byte[] ack = ReadPacket(out type);
                if (type != 0x20 || ack.Length != 2)
                {
                    throw new IOException("the broker did not answer CONNECT with CONNACK");
                }
                if (ack[1] != 0)
                {
                    tcp.Close();
                    return ack[1];
                }
            }
            catch (Exception exp)
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
                throw new MqttConnectionException("Exception connecting to the broker", exp);
            }
            connected = 1;
            receiver = new Thread(Receive) { IsBackground = true };
            receiver.Start();
            if (keepAlivePeriod > 0)
            {
                pingTimer = new Timer(Ping, null, keepAlivePeriod * 500, keepAlivePeriod * 500);
            }
            return 0;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            MemoryStream body = new MemoryStream();
            WriteId(body, id);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            Send(0x82, body);
            return id;
        }

        public ushort Unsubscribe(string[] topics)
        {
            ushort id = NextId();
            MemoryStream body = new MemoryStream();
            WriteId(body, id);
            foreach (string topic in topics)
            {
                WriteString(body, topic);
            }
            Send(0xA2, body);
            return id;
        }

        public void Disconnect()
        {
            try
            {
                Send(0xE0, new MemoryStream());
            }
            finally
            {
                Close();
            }
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    int type;
                    byte[] packet = ReadPacket(out type);
                    switch (type & 0xF0)
                    {
                        case 0x30:
                            Publish(type, packet);
                            break;
                        case 0x90:
                            if (MqttMsgSubscribed != null)
                            {
                                MqttMsgSubscribed(this, new MqttMsgSubscribedEventArgs(ReadId(packet, 0)));
                            }
                            break;
                        case 0xB0:
                            if (MqttMsgUnsubscribed != null)
                            {
                                MqttMsgUnsubscribed(this, new MqttMsgUnsubscribedEventArgs(ReadId(packet, 0)));
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void Publish(int type, byte[] packet)
        {
            int topicLength = ReadId(packet, 0);
            string topic = Encoding.UTF8.GetString(packet, 2, topicLength);
            int offset = 2 + topicLength;
            // Any nonzero QoS gets a PUBACK here, so a QoS 2 message is acknowledged as if it were
            // QoS 1. M2Mqtt instead answers QoS 2 with PUBREC and completes the PUBREL/PUBCOMP
            // exchange.
            if ((type & 0x06) != 0)
            {
                MemoryStream ack = new MemoryStream();
                WriteId(ack, ReadId(packet, offset));
                Send(0x40, ack);
                offset += 2;
            }
            byte[] message = new byte[packet.Length - offset];
            Array.Copy(packet, offset, message, 0, message.Length);
            if (MqttMsgPublishReceived != null)
            {
                MqttMsgPublishReceived(this, new MqttMsgPublishEventArgs(topic, message));
            }
        }

        private void Ping(object state)
        {
            try
            {
                Send(0xC0, new MemoryStream());
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void Close()
        {
            if (Interlocked.Exchange(ref connected, 0) == 0)
            {
                return;
            }
            pingTimer?.Dispose();
            tcp.Close();
            if (ConnectionClosed != null)
            {
                ConnectionClosed(this, EventArgs.Empty);
            }
        }

        private ushort NextId()
        {
            return (ushort)((Interlocked.Increment(ref lastId) - 1) % ushort.MaxValue + 1);
        }

        private void Send(int type, MemoryStream body)
        {
            MemoryStream packet = new MemoryStream();
            packet.WriteByte((byte)type);
            long length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            body.WriteTo(packet);
            lock (writeLock)
            {
                stream.Write(packet.GetBuffer(), 0, (int)packet.Length);
                stream.Flush();
            }
        }

        private byte[] ReadPacket(out int type)
        {
            type = ReadByte();
            int length = 0, shift = 0, digit;
            do
            {
                digit = ReadByte();
                length |= (digit & 0x7F) << shift;
                shift += 7;
            } while ((digit & 0x80) != 0);
            byte[] packet = new byte[length];
            for (int read = 0, count; read < length; read += count)
            {
                count = stream.Read(packet, read, length - read);
                if (count <= 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return packet;
        }

        private int ReadByte()
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return value;
        }

        private static ushort ReadId(byte[] packet, int offset)
        {
            return (ushort)(packet[offset] << 8 | packet[offset + 1]);
        }

        private static void WriteId(MemoryStream body, ushort value)
        {
            body.WriteByte((byte)(value >> 8));
            body.WriteByte((byte)value);
        }

        private static void WriteString(MemoryStream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            WriteId(body, (ushort)bytes.Length);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
