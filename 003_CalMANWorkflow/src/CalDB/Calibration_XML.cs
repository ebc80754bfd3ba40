using System.Drawing;
using System.Xml.Serialization;

namespace Cal.CalDB
{
    /// <summary>
    /// The saved form of a calibration session, kept with a report: identity, workstation and
    /// display as they were.
    /// </summary>
    public class Calibration_XML
    {
        [XmlAttribute]
        public string Name;
        public Identity_XML Identity;
        public Workstation_XML Workstation;
        public Display_XML Display;

        public Calibration_XML()
        {
        }

        public Calibration_XML(TemporaryCalibration session)
        {
            Name = session.Name;
            if (session.Identity != null)
            {
                Identity = new Identity_XML(session.Identity);
            }
            if (session.Workstation != null)
            {
                Workstation = new Workstation_XML(session.Workstation);
            }
            if (session.Display != null)
            {
                Display = new Display_XML(session.Display);
            }
        }
    }

    public class Identity_XML
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string URL;
        [XmlAttribute]
        public string Email;
        public string Notes;
        public Address_XML Address;
        /// <summary>
        /// The logo as PNG bytes; Logo is the image they hold.
        /// </summary>
        public byte[] LogoData;

        [XmlIgnore]
        public Image Logo
        {
            get { return ImageByteConverter.GetImageEX(LogoData); }
            set { LogoData = ImageByteConverter.GetBytes(value); }
        }

        public Identity_XML()
        {
        }

        public Identity_XML(IIdentity source)
        {
            Name = source.Name;
            URL = source.URL;
            Email = source.Email;
            Notes = source.Notes;
            Logo = source.Logo;
            if (source.Address != null)
            {
                Address = new Address_XML(source.Address);
            }
        }
    }

    public class Address_XML : IAddress
    {
        [XmlAttribute]
        public string AddressLine1 { get; set; }
        [XmlAttribute]
        public string AddressLine2 { get; set; }
        [XmlAttribute]
        public string City { get; set; }
        [XmlAttribute]
        public string State { get; set; }
        [XmlAttribute]
        public string Zip { get; set; }
        [XmlAttribute]
        public string Country { get; set; }
        [XmlAttribute]
        public string Phone1 { get; set; }
        [XmlAttribute]
        public string Phone2 { get; set; }

        public Address_XML()
        {
        }

        public Address_XML(IAddress source)
        {
            AddressLine1 = source.AddressLine1;
            AddressLine2 = source.AddressLine2;
            City = source.City;
            State = source.State;
            Zip = source.Zip;
            Country = source.Country;
            Phone1 = source.Phone1;
            Phone2 = source.Phone2;
        }

        public IAddress ToTemporaryAddress()
        {
            return new Address_XML(this);
        }
    }

    public class Workstation_XML
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Description;
        [XmlAttribute]
        public int Rows;
        [XmlAttribute]
        public int Cols;

        public Workstation_XML()
        {
        }

        public Workstation_XML(IWorkstation source)
        {
            Name = source.Name;
            Description = source.Description;
            Rows = source.Rows;
            Cols = source.Cols;
        }
    }

    public class Display_XML
    {
        [XmlAttribute]
        public string Manufacturer;
        [XmlAttribute]
        public string Model;
        [XmlAttribute]
        public string Serial;
        [XmlAttribute]
        public int Row;
        [XmlAttribute]
        public int Col;
        public string Notes;

        public Display_XML()
        {
        }

        public Display_XML(IDisplays source)
        {
            Manufacturer = source.Manufacturer;
            Model = source.Model;
            Serial = source.Serial;
            Row = source.Row;
            Col = source.Col;
            Notes = source.Notes;
        }
    }
}
