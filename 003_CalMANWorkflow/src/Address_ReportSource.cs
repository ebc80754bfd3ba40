using System.ComponentModel;
using Cal.CalDB;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A report's own copy of an address, so later edits of the stored address do not change a
    /// report already made. Built empty or copied from another address (none copies nothing).
    /// </summary>
    public class Address_ReportSource : IAddress, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Address_ReportSource()
        {
        }

        public Address_ReportSource(IAddress source)
        {
            if (source != null)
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
        }

        private string _AddressLine1;
        public string AddressLine1 { get { return _AddressLine1; } set { Set(ref _AddressLine1, value, "AddressLine1"); } }

        private string _AddressLine2;
        public string AddressLine2 { get { return _AddressLine2; } set { Set(ref _AddressLine2, value, "AddressLine2"); } }

        private string _City;
        public string City { get { return _City; } set { Set(ref _City, value, "City"); } }

        private string _State;
        public string State { get { return _State; } set { Set(ref _State, value, "State"); } }

        private string _Zip;
        public string Zip { get { return _Zip; } set { Set(ref _Zip, value, "Zip"); } }

        private string _Country;
        public string Country { get { return _Country; } set { Set(ref _Country, value, "Country"); } }

        private string _Phone1;
        public string Phone1 { get { return _Phone1; } set { Set(ref _Phone1, value, "Phone1"); } }

        private string _Phone2;
        public string Phone2 { get { return _Phone2; } set { Set(ref _Phone2, value, "Phone2"); } }

        public IAddress ToTemporaryAddress()
        {
            return new Address_ReportSource(this);
        }

        private void Set(ref string field, string value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
