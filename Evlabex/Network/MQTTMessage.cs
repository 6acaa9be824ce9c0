/*
 * Command message exchanged over MQTT: command names the action and data carries its arguments as
 * a raw JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evlabex.Logs;

namespace Evlabex.Network
{
	public class MQTTMessage
	{
		[JsonProperty("device-uuid")]
		public string device_uuid { get; set; }
		[JsonProperty("message-id")]
		public string message_id { get; set; }
		public string command { get; set; }
		public JObject data { get; set; }

		/// <summary>
		/// Returns an empty string if serialization throws.
		/// </summary>
		public string ToJson()
		{
			try
			{
				return JsonConvert.SerializeObject(this);
			}
			catch (System.Exception exp)
			{
				LogManager.WriterExceptionLog(exp.Message);
				return string.Empty;
			}

		}
	}

}
