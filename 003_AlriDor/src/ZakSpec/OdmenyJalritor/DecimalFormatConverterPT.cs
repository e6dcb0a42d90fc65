/*
 * Serializes decimals as JSON strings in N2 format, with two decimals and the current culture's
 * group separator, so 1234.5 becomes "1,234.50" under an English culture. CanRead is false, so the
 * serializer never calls ReadJson.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlTypes;
using System.Web;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class DecimalFormatConverterPT : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(String.Format("{0:N2}", value));
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
