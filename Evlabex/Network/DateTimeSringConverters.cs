/*
 * Json.NET converter that writes a DateTime as its ToString text and reads it back with
 * DateTime.Parse, both under the current culture.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Evlabex.Network
{
    public class DateTimeSringConverters : DateTimeConverterBase
    {
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
          return DateTime.Parse(reader.Value as string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
