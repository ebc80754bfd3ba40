/*
 * Holds a change-notifying copy of a company identity for report field lookup: name, address, web
 * address, email, notes and logo. It can be built from the older company XML record, from the
 * identity XML record, or from any IIdentity, and each constructor wraps the address in an
 * Address_ReportSource. Setters raise PropertyChanged only on change. For the string properties
 * that test compares values; for Address and Logo it compares references. SaveChanges and
 * CancelChanges return false, and report code reads values through PropertyNames and
 * GetPropertyValue.
 */
using System.ComponentModel;
using CalBinding;
using Cal.CalDB;
using Cal.CalIO;
using System.Drawing;

namespace CalMAN_Workflow
{
    public class Identity_ReportSource : IIdentity, INotifyPropertyChanged, ICalDataSourceProvider
    {
        string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Assigned only by the constructors, always as a new Address_ReportSource.
        /// </summary>
        IAddress _Address;
        public IAddress Address
        {
            get { return _Address; }
            private set
            {
                if (value != _Address)
                {
                    _Address = value;
                    OnPropertyChanged("Address");
                }
            }
        }
        string _URL;
        public string URL
        {
            get { return _URL; }
            set
            {
                if (value != _URL)
                {
                    _URL = value;
                    OnPropertyChanged("URL");
                }
            }
        }
        string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (value != _Email)
                {
                    _Email = value;
                    OnPropertyChanged("Email");
                }
            }
        }
        string _Notes;
        public string Notes
        {
            get { return _Notes; }
            set
            {
                if (value != _Notes)
                {
                    _Notes = value;
                    OnPropertyChanged("Notes");
                }
            }
        }
        Image _Logo;
        /// <summary>
        /// Compared by reference, so assigning a different Image object with the same pixels still
        /// raises the event.
        /// </summary>
        public Image Logo
        {
            get { return _Logo; }
            set
            {
                if (value != _Logo)
                {
                    _Logo = value;
                    OnPropertyChanged("Logo");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Maps the older company record. AddressLine3 becomes City, and CompanyPhone and
        /// CompanyAltPhone become Phone1 and Phone2. The logo is decoded only when CompanyLogo is
        /// present; otherwise Logo stays null.
        /// </summary>
        public Identity_ReportSource(XML_CompanyInfo oldSource)
        {
            Name = oldSource.CompanyName;
            URL = oldSource.WebAddress;
            Email = oldSource.EmailAddress;
            Notes = oldSource.CompanyNote;
            WorkflowImage logo = null;
            if (oldSource.CompanyLogo != null)
            {
                // The XML image is wrapped in a WorkflowImage, and its current image bytes are
                // turned into an Image by ImageByteConverter.GetImageEX.
                logo = new WorkflowImage(oldSource.CompanyLogo);
                Logo = ImageByteConverter.GetImageEX(logo.CurrentImageData);
            }

            // The older record has no separate state or zip fields, so only these five address
            // values carry over.
            Address = new Address_ReportSource() { 
                AddressLine1 = oldSource.AddressLine1, 
                AddressLine2 = oldSource.AddressLine2, 
                City = oldSource.AddressLine3, 
                Phone1 = oldSource.CompanyPhone, 
                Phone2 = oldSource.CompanyAltPhone };
        }

        /// <summary>
        /// Copies from the identity XML record. Logo receives the same Image reference the record
        /// holds.
        /// </summary>
        public Identity_ReportSource(Identity_XML source)
        {
            Name = source.Name;
            Address = new Address_ReportSource(source.Address);
            URL = source.URL;
            Email = source.Email;
            Notes = source.Notes;
            Logo = source.Logo;
        }

        /// <summary>
        /// source.Address must not be null, because ToTemporaryAddress is called on it before the
        /// result is wrapped.
        /// </summary>
        public Identity_ReportSource(IIdentity source)
        {
            Name = source.Name;
            Address = new Address_ReportSource(source.Address.ToTemporaryAddress());
            URL = source.URL;
            Email = source.Email;
            Notes = source.Notes;
            Logo = source.Logo;
        }

        #region IIdentity Members
        /// <summary>
        /// Both return false regardless of what has been set on this object.
        /// </summary>
        public bool SaveChanges()
        {
            return false;
        }

        public bool CancelChanges()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// The handler is copied to a local before the null check, so a concurrent unsubscribe
        /// cannot leave a null to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region ICalDataSourceProvider Members

        public string[] PropertyNames
        {
            get { return CalDB_PropertyNames.IdentityNames; }
        }

        /// <summary>
        /// Reads the named property by reflection over this object through
        /// FieldValueReflectorProperty.
        /// </summary>
        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }



        #endregion
    }
}
