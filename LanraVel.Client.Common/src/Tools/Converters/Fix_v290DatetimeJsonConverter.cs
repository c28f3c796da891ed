using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanraVel.Client.Common.Tools.Converters
{
    public class Fix_v290DatetimeJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The converter is read-only; CanWrite is false, so the serializer never calls this
            // method.
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            try
            {
                return (DateTimeOffset) serializer.Deserialize(token.CreateReader(), typeof(DateTimeOffset));
            }
            catch
            {
                // Values that cannot be read as DateTimeOffset fall back to DateTime. The offset
                // follows the value's kind: UTC values get a zero offset, others the local offset.
                var dt = (DateTime) serializer.Deserialize(token.CreateReader(), typeof(DateTime));
                return new DateTimeOffset(dt);
            }
        }

        public override bool CanWrite => false;


        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTimeOffset);
        }
    }
}
