using System.Xml.Serialization;

namespace Valmenex.LorneBex {
    /// <summary>
    /// The named sources with their sizes, plus the default size.
    /// </summary>
    public class SourcesSizes_XML {
        /// <summary>
        ///   The names of the sources, and their size
        /// </summary>
        [XmlElement("Size")]
        public SourceSize[] Sizes;

        /// <summary>
        ///   Set the Default size in the XML
        /// </summary>
        [XmlAttribute("Default")]
        public int DefaultSize;

    }
}
