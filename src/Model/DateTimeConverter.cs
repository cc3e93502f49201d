using Newtonsoft.Json;
using System;
using System.Globalization;

namespace JalvaRo.Model
{
    /// <summary>
    /// Writes dates in UTC as "yyyy-MM-ddTHH:mm:ss.fffZ", the format of the engagement requests, and
    /// reads them back.
    /// </summary>
    internal class DateTimeConverter : JsonConverter
    {
        private const string Format = "yyyy-MM-ddTHH:mm:ss.fffZ";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToUniversalTime().ToString(Format, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Json.NET may have read the string as a date already.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                return null;
            }
            if (reader.Value is DateTime date)
            {
                return date.ToUniversalTime();
            }
            return DateTime.ParseExact((string)reader.Value, Format, CultureInfo.InvariantCulture,
                                       DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
