using System.Xml.Serialization;

namespace CalWinCOM
{
    /// <summary>
    /// The root of a secure key set as CalLoaderCOM.LoadSecureKeys reads it.
    /// </summary>
    [XmlRoot("SecureRoot")]
    public class SecureRoot
    {
        [XmlElement("SecureKey")]
        public SecureKey_XML[] SecureKey { get; set; } = new SecureKey_XML[0];
    }

    /// <summary>
    /// One key of the set, as serialised.
    /// </summary>
    public class SecureKey_XML
    {
        [XmlAttribute]
        public string Id { get; set; }

        public string Passphrase { get; set; }

        public string Signature { get; set; }

        public string Key { get; set; }
    }

    /// <summary>
    /// A loaded key: the id callers name and the three values handed to the loader's crypto calls.
    /// </summary>
    public class SecureKey
    {
        public SecureKey(SecureKey_XML item)
        {
            this.Id = item.Id;
            this.Passphrase = item.Passphrase;
            this.Signature = item.Signature;
            this.Key = item.Key;
        }

        public string Id { get; private set; }

        public string Passphrase { get; private set; }

        public string Signature { get; private set; }

        public string Key { get; private set; }
    }
}
