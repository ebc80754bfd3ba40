using System.Reflection;
using Cal.CalIO;

namespace Cal.CalDB
{
    /// <summary>
    /// Reads a named public property of a record as a report field.
    /// </summary>
    public static class FieldValueReflectorProperty
    {
        /// <summary>
        /// The property's value as text; null when the record has no such property.
        /// </summary>
        public static IFieldValue GetPropertyValue(object source, string propertyName)
        {
            if (source == null || string.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            PropertyInfo property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || property.GetIndexParameters().Length != 0)
            {
                return null;
            }
            object value = property.GetValue(source, null);
            return new StringFieldValue(value != null ? value.ToString() : "");
        }
    }

    /// <summary>
    /// The record fields a report can show, per record type.
    /// </summary>
    public static class CalDB_PropertyNames
    {
        public static readonly string[] DisplayNames = new[] { "Name", "Manufacturer", "Model", "Serial", "Notes", "Row", "Col" };
        public static readonly string[] IdentityNames = new[] { "Name", "URL", "Email", "Notes" };
        public static readonly string[] WorkstationNames = new[] { "Name", "Description", "CalibrationTarget", "Rows", "Cols" };
    }
}
