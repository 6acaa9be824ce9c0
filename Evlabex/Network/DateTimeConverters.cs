/*
 * Json.NET converter that writes a DateTime as a millisecond count from the epoch and reads such a
 * number back, giving null for a JSON null.
 */
namespace Evlabex.Network
{
  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;
  using System;

  public class DateTimeConverters : DateTimeConverterBase
  {
    /// <summary>
    /// The epoch is converted from UTC to local clock time. Subtracting it from a local DateTime
    /// therefore gives Unix milliseconds, but subtraction ignores Kind, so inputs are taken as
    /// local.
    /// </summary>
    private static readonly DateTime _epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      writer.WriteValue((long)(((DateTime) value) - _epoch).TotalMilliseconds);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (reader.Value == null)
      {
        return null;
      }
      long milliseconds = Convert.ToInt64(reader.Value);
      return _epoch.AddMilliseconds(milliseconds);
    }
  }
}
