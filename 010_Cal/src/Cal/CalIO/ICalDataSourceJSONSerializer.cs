using Newtonsoft.Json;
using System;

namespace Cal.CalIO
{
    /// <summary>
    /// A JSON serializer for ICalDataSourceProvider classes such as meters and displays
    /// to provide a uniform JSON output for hardware data objects
    /// </summary>
    public class ICalDataSourceJSONSerializer : JsonConverter
    {
        public ICalDataSourceJSONSerializer ()
        { }

        /// <summary>
        /// Returning false means Json.NET uses this converter only for writing, so ReadJson is not
        /// reached through normal deserialization.
        /// </summary>
        public override bool CanRead
        { get { return false; } }

        public override bool CanConvert (Type objectType)
        {
            return typeof (ICalDataSourceProvider).IsAssignableFrom (objectType);
        }

        public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // we don't read a JSON string directly into a decoded ICalDataSourceProvider object
            throw new NotSupportedException ();
        }

        /// <summary>
        /// Writes one flat JSON object with one member per property name. Numeric fields become
        /// JSON numbers and all other fields become strings.
        /// </summary>
        public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanConvert restricts this converter to ICalDataSourceProvider types, so the cast
            // does not yield null for values routed here.
            ICalDataSourceProvider dataSource = value as ICalDataSourceProvider;

            string[] propertyKeys = dataSource.PropertyNames;
            writer.WriteStartObject ();
            foreach (var key in propertyKeys)
            {
                // never include the Custom Date field
                if (key != "Custom Date")
                {
                    writer.WritePropertyName (key);
                    IFieldValue val = dataSource.GetPropertyValue (key);
                    if (val is INumericFieldValue)
                        writer.WriteValue ((val as INumericFieldValue).ValueAsDouble);
                    else
                        writer.WriteValue (val.ValueAsString);
                }
            }
            writer.WriteEndObject ();
        }
    }
}
