/*
 * Json.NET converter that writes a SourceSaturationDescription as an object with two properties:
 * Name, and InputType as its enum name. Reading is not supported.
 */
using System;
using CalAppPlatform;

using Newtonsoft.Json;

namespace Cal.CalIO
{
    public class SourceSaturationDescriptionJSONSerializer : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
		{
			return typeof(Cal.CalIO.SourceSaturationDescription).IsAssignableFrom(objectType);
		}
		public override bool CanRead
		{
			get
			{
				// With CanRead false, Json.NET does not call ReadJson and reads these types
				// without this converter.
				return false;
			}
		}
		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			Cal.CalIO.SourceSaturationDescription ssd = value as Cal.CalIO.SourceSaturationDescription;
			// Any other value writes nothing at all.
			if (ssd != null)
			{
				writer.WriteStartObject();
				writer.WritePropertyName("Name");
				writer.WriteValue(ssd.Name);
				writer.WritePropertyName("InputType");
				writer.WriteValue(ssd.InputType.ToString());
				writer.WriteEndObject();
			}
		}

    }
}
