using System;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A fairly generic Chart style definition
    /// </summary>
    public class ChartStyleDefinition
    {
        [XmlAttribute("ChartStyle")]
        public ChartStyle	chartstyle;
        [XmlAttribute("EngUS")]
        public String	engus;
		/// <summary>
		/// The display text is the EngUS value, which is null when that attribute is absent.
		/// </summary>
		public override string ToString()
		{
			return   engus;
		}

    }
}
