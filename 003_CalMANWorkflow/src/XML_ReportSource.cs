/*
 * Defines the XML-serializable records for calibrator and company details, and the customer
 * details object used by reports. XML_CalibratorInfo and XML_CompanyInfo are plain groups of
 * fields; their public fields become child elements under the roots Calibrator and Company.
 * XML_CompanyInfo is the input that Identity_ReportSource maps in its older-record constructor.
 * ReportCustomerInfo stores its values as XML attributes, raises PropertyChanged on each real
 * change and fills itself from database rows through ImportCurrentCustomer. It answers report
 * field lookups through a fixed name list and a switch, which adds the derived FullName and
 * CityStateZip fields.
 */
using System;
using System.ComponentModel;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Each public field is written as an element of the same name. XmlSerializer leaves a null
    /// string field out of the output.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Calibrator")]
    public class XML_CalibratorInfo
    {
        [System.Xml.Serialization.XmlElement]
        public string FirstName;
        [System.Xml.Serialization.XmlElement]
        public string LastName;
        [System.Xml.Serialization.XmlElement]
        public string CellPhone;
        [System.Xml.Serialization.XmlElement]
        public string AltPhone;
        [System.Xml.Serialization.XmlElement]
        public string PersonalEmail;
        [System.Xml.Serialization.XmlElement]
        public string CalibratorNote;
    }

    /// <summary>
    /// Root element Company. AddressLine3 is the value Identity_ReportSource takes as the city.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Company")]
    public class XML_CompanyInfo
    {
        [System.Xml.Serialization.XmlElement]
        public string CompanyName;
        [System.Xml.Serialization.XmlElement]
        public string AddressLine1;
        [System.Xml.Serialization.XmlElement]
        public string AddressLine2;
        [System.Xml.Serialization.XmlElement]
        public string AddressLine3;
        [System.Xml.Serialization.XmlElement]
        public string WebAddress;
        [System.Xml.Serialization.XmlElement]
        public string EmailAddress;
        [System.Xml.Serialization.XmlElement]
        public string CompanyPhone;
        [System.Xml.Serialization.XmlElement]
        public string CompanyAltPhone;
        [System.Xml.Serialization.XmlElement]
        public string CompanyNote;
        /// <summary>
        /// Null unless a logo was stored; Identity_ReportSource decodes it only when it is present.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public XML_WorkflowImage CompanyLogo = null;
    }

    public class ReportCustomerInfo : INotifyPropertyChanged, ICalDataSourceProvider
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [System.Xml.Serialization.XmlIgnore]
        private string _LastName = "";
        /// <summary>
        /// Written as an attribute named LastName on the element holding this object. Every public
        /// string property below follows the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string LastName
        {
            get { return _LastName; }
            set
            {
                if (_LastName != value)
                {
                    _LastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _FirstName = "";
        [System.Xml.Serialization.XmlAttribute]
        public string FirstName
        {
            get { return _FirstName; }
            set
            {
                if (_FirstName != value)
                {
                    _FirstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _PhoneNumber1 = "";
        [System.Xml.Serialization.XmlAttribute]
        public string PhoneNumber1
        {
            get { return _PhoneNumber1; }
            set
            {
                if (_PhoneNumber1 != value)
                {
                    _PhoneNumber1 = value;
                    OnPropertyChanged("PhoneNumber1");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _PhoneNumber2 = "";
        [System.Xml.Serialization.XmlAttribute]
        public string PhoneNumber2
        {
            get { return _PhoneNumber2; }
            set
            {
                if (_PhoneNumber2 != value)
                {
                    _PhoneNumber2 = value;
                    OnPropertyChanged("PhoneNumber2");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _EmailAddress = "";
        [System.Xml.Serialization.XmlAttribute]
        public string EmailAddress
        {
            get { return _EmailAddress; }
            set
            {
                if (_EmailAddress != value)
                {
                    _EmailAddress = value;
                    OnPropertyChanged("EmailAddress");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _StreetAddress = "";
        [System.Xml.Serialization.XmlAttribute]
        public string StreetAddress
        {
            get { return _StreetAddress; }
            set
            {
                if (_StreetAddress != value)
                {
                    _StreetAddress = value;
                    OnPropertyChanged("StreetAddress");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _City = "";
        [System.Xml.Serialization.XmlAttribute]
        public string City
        {
            get { return _City; }
            set
            {
                if (_City != value)
                {
                    _City = value;
                    OnPropertyChanged("City");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _State = "";
        [System.Xml.Serialization.XmlAttribute]
        public string State
        {
            get { return _State; }
            set
            {
                if (_State != value)
                {
                    _State = value;
                    OnPropertyChanged("State");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _Zip = "";
        [System.Xml.Serialization.XmlAttribute]
        public string Zip
        {
            get { return _Zip; }
            set
            {
                if (_Zip != value)
                {
                    _Zip = value;
                    OnPropertyChanged("Zip");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _Notes = "";
        [System.Xml.Serialization.XmlAttribute]
        public string Notes
        {
            get { return _Notes; }
            set
            {
                if (_Notes != value)
                {
                    _Notes = value;
                    OnPropertyChanged("Notes");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private string _CalibrationDescription = "";
        [System.Xml.Serialization.XmlAttribute]
        public string CalibrationDescription
        {
            get { return _CalibrationDescription; }
            set
            {
                if (_CalibrationDescription != value)
                {
                    _CalibrationDescription = value;
                    OnPropertyChanged("CalibrationDescription");
                }
            }
        }

        /// <summary>
        /// Excluded from XML output. It returns the same static array on every call, so a change
        /// made to it by a caller would be seen by all instances.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string[] PropertyNames
        {
            get { return StaticPropertyNames; }
        }

        /// <summary>
        /// Thirteen names, one for each case in GetPropertyValue. FullName and CityStateZip have no
        /// stored property and are computed there.
        /// </summary>
        static readonly string[] StaticPropertyNames = {
            "FullName",
            "LastName",
            "FirstName",
            "PhoneNumber1",
            "PhoneNumber2",
            "EmailAddress",
            "StreetAddress",
            "City",
            "State",
            "Zip",
            "CityStateZip",
            "Notes",
            "CalibrationDescription",
        };

        /// <summary>
        /// Returns without change when currentCustomer is null. Each named column must exist in the
        /// row, or the DataRow indexer throws. A DBNull cell becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        public void ImportCurrentCustomer(System.Data.DataRow currentCustomer, System.Data.DataRow currentCalibration)
        {
            if (currentCustomer == null)
                return;

            LastName = Convert.ToString(currentCustomer["LastName"]);
            FirstName = Convert.ToString(currentCustomer["FirstName"]);
            PhoneNumber1 = Convert.ToString(currentCustomer["PhoneNumber1"]);
            PhoneNumber2 = Convert.ToString(currentCustomer["PhoneNumber2"]);
            EmailAddress = Convert.ToString(currentCustomer["EmailAddress"]);
            StreetAddress = Convert.ToString(currentCustomer["StreetAddress"]);
            City = Convert.ToString(currentCustomer["City"]);
            State = Convert.ToString(currentCustomer["State"]);
            Zip = Convert.ToString(currentCustomer["Zip"]);
            Notes = Convert.ToString(currentCustomer["Notes"]);

            // Without a calibration row, CalibrationDescription keeps whatever value it already
            // had.
            if (currentCalibration != null)
                CalibrationDescription = Convert.ToString(currentCalibration["Description"]);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Any name not handled below, including one outside PropertyNames, yields an empty-string
        /// value rather than an error. FullName joins the first and last names with a space: "A"
        /// and "B" give "A B", and two empty names give a single space.
        /// </summary>
        public IFieldValue GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "FullName":
                    return new StringFieldValue(FirstName + " " + LastName);
                case "LastName":
                    return new StringFieldValue(LastName);
                case "FirstName":
                    return new StringFieldValue(FirstName);
                case "PhoneNumber1":
                    return new StringFieldValue(PhoneNumber1);
                case "PhoneNumber2":
                    return new StringFieldValue(PhoneNumber2);
                case "EmailAddress":
                    return new StringFieldValue(EmailAddress);
                case "StreetAddress":
                    return new StringFieldValue(StreetAddress);
                case "City":
                    return new StringFieldValue(City);
                case "State":
                    return new StringFieldValue(State);
                case "Zip":
                    return new StringFieldValue(Zip);
                case "CityStateZip":
                    // Combines the three stored parts through CityStateZipFormat, so the
                    // null-argument rule there applies to these properties too.
                    return new StringFieldValue(CityStateZipFormat( City, State, Zip));
                case "Notes":
                    return new StringFieldValue(Notes);
                case "CalibrationDescription":
                    return new StringFieldValue(CalibrationDescription);
            }
            return new StringFieldValue("");
        }


        /// <summary>
        /// Trims the three parts and joins the non-blank ones. No argument may be null, since Trim
        /// is called on each. A part made only of spaces counts as blank after trimming.
        /// </summary>
        public static string CityStateZipFormat(string city, string state, string zip)
        {
            city  = city.Trim();
            state = state.Trim();
            zip   = zip.Trim();

            bool cityBlank  = String.IsNullOrEmpty(city);
            bool stateBlank = String.IsNullOrEmpty(state);
            bool zipBlank   = String.IsNullOrEmpty(zip);

            string cityStateZip = "";

            // Without a city: state "S" and zip "Z" give "S Z", only the zip gives "Z", only the
            // state gives "S", and neither gives "".
            if ( cityBlank )  // No City Name
            {
                     // When only one of state and zip is set, at most one of the two checks that
                     // follow applies, so their order does not matter.
                     if (!stateBlank && !zipBlank) cityStateZip  = state + " " + zip;
                else { if (!zipBlank)   cityStateZip = zip;
                       if (!stateBlank) cityStateZip = state;   }
            }
            else     // Have a City Name
            {
                // With a city "C": both parts give "C, S Z", only the zip gives "C, Z", only the
                // state gives "C, S", and neither gives "C".
                cityStateZip = city;
                     if (!stateBlank && !zipBlank) cityStateZip = cityStateZip + ", " + state + " " + zip;
                else { if (!zipBlank)   cityStateZip = cityStateZip + ", "  + zip;
                       if (!stateBlank) cityStateZip = cityStateZip + ", "  + state;   }
            }

            return cityStateZip;

        }
    }
    
}
