/*
 * A read-only Newtonsoft.Json converter for DateTimeOffset and nullable DateTimeOffset that also
 * accepts values which only parse as DateTime.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanraVel.Common.Tools.Converters
{
    /// <summary>
    /// Fix old backup format (formDataField.Value['DateValue'] is datetime format and not datetimeOffset)
    /// Newtonsoft is return the right date format, but without Offset
    /// </summary>
    public class Fix_v290DatetimeJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The token is buffered first so it can be read a second time if the DateTimeOffset
            // attempt fails.
            var jsonDate = JToken.Load(reader);
            try
            {
                if (objectType == typeof(System.DateTimeOffset?))
                {
                    return serializer.Deserialize(jsonDate.CreateReader(), typeof(System.DateTimeOffset?));
                }
                return serializer.Deserialize(jsonDate.CreateReader(), typeof(System.DateTimeOffset));
            }
            catch
            {
                // On any failure the same token is read as a nullable DateTime; null stays null,
                // otherwise the offset comes from the DateTime's Kind: zero for UTC, the local
                // offset for local or unspecified values.
                var oldDatetime = (System.DateTime?)serializer.Deserialize(jsonDate.CreateReader(), typeof(System.DateTime?));
                if (oldDatetime == null) return null;

                var newDateTimeOffset = new System.DateTimeOffset(oldDatetime.Value);
                return newDateTimeOffset;
            }
        }

        /// <summary>
        /// Writing is refused here and WriteJson throws, so serialization falls back to default
        /// handling.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(System.DateTimeOffset) || objectType == typeof(System.DateTimeOffset?);
        }
    }
}
