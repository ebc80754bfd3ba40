/*
 * Carries one DDC capability's range settings (minimum, maximum, default, increment and enabled
 * flag) in an XML-serializable form, and converts both ways to ProfileDDC_Defaults by copying all
 * six values.
 */
using System.Xml.Serialization;
using ClientPlatform;

namespace XmlDB
{
	public class ProfileDDC_DefaultsXML
	{
		#region XML Properties
		[XmlAttribute]
		public int Cap { get; set; }

		/// <summary>
		/// Filled for readability. BUT IGNORED BY AUTOFILLER.
		/// </summary>
		[XmlAttribute]
		public string CapType
		{
			// The name comes from casting Cap to DefinedCaps, and a Cap with no matching member
			// yields its number as text. The empty setter lets XmlSerializer include the attribute
			// while discarding whatever is read back.
			get { return ((DefinedCaps)Cap).ToString(); }
			set {}
		}

		[XmlAttribute]
		public double Min { get; set; }

		[XmlAttribute]
		public double Max { get; set; }

		[XmlAttribute]
		public double Default { get; set; }

		[XmlAttribute]
		public double Increment { get; set; }

		[XmlAttribute]
		public bool IsEnabled { get; set; }
		#endregion

		public ProfileDDC_DefaultsXML()
		{
			// XmlSerializer uses this constructor, so a stored entry without an IsEnabled
			// attribute loads as enabled.
			IsEnabled = true;
		}

		public ProfileDDC_DefaultsXML(int cap, double min, double max, double defaultVal, double increment, bool enabled)
		{
			this.Cap = cap;
			this.Min = min;
			this.Max = max;
			this.Default = defaultVal;
			this.Increment = increment;
			this.IsEnabled = enabled;
		}

		public ProfileDDC_DefaultsXML(ProfileDDC_Defaults capDefaults)
		{
			Cap = capDefaults.Cap;
			Min = capDefaults.Min;
			Max = capDefaults.Max;
			Default = capDefaults.Default;
			Increment = capDefaults.Increment;
			IsEnabled = capDefaults.IsEnabled;
		}

		public ProfileDDC_Defaults GetAsDefaults()
		{
			return new ProfileDDC_Defaults(Cap, Min, Max, Default, Increment, IsEnabled);
		}
	}
}
