using System.Xml.Serialization;
using Cal.CalIO;

namespace Valmenex.LorneBex
{
    /// <summary>
    /// One saved Command element of a player: the navigation command and its Pronto IR code.
    /// </summary>
    public class XML_DVDCommand
    {
        [XmlAttribute()]
        public DVDCommands Command;

        [XmlAttribute()]
        public string Pronto;
    }
}
