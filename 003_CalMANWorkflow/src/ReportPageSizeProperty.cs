using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The paper a report prints on: the page's width and height in device-independent pixels
    /// (1/96 inch) as the paper stands upright, and whether the report is turned to landscape.
    /// </summary>
    public class ReportPageSizeProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ReportPageSizes _PageSize = ReportPageSizes.Letter;
        public ReportPageSizes PageSize
        {
            get { return _PageSize; }
            set
            {
                if (_PageSize != value)
                {
                    _PageSize = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                        handler(this, new PropertyChangedEventArgs("PageSize"));
                }
            }
        }

        public bool IsLandscape
        {
            get { return PageSize == ReportPageSizes.Letter_Landscape || PageSize == ReportPageSizes.A4_Landscape; }
        }

        /// <summary>
        /// Letter is 8.5 by 11 inches, A4 210 by 297 mm.
        /// </summary>
        public int PageWidth
        {
            get { return IsA4 ? 794 : 816; }
        }

        public int PageHeight
        {
            get { return IsA4 ? 1123 : 1056; }
        }

        private bool IsA4
        {
            get { return PageSize == ReportPageSizes.A4 || PageSize == ReportPageSizes.A4_Landscape; }
        }
    }
}
