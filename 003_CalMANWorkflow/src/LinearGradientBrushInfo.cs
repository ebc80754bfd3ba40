using System.Collections.ObjectModel;
using System.Drawing;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Describes a linear graidient brush which allows the 
    /// use to modify the markers that exist in between fills before the outside display area is reached.
    /// </summary>
    public class LinearGradientBrushInfo : SimpleDependencyObject, IBrushInfo
    {
        #region Fields
        /// <summary>
        /// The collection is created once and exposed without a setter. Callers edit the stops in
        /// place, and replacing the collection is not possible.
        /// </summary>
        private ObservableCollection<GradientStopInfo> _GradientStopInfos = new ObservableCollection<GradientStopInfo>();

        /// <summary>
        /// Relative start and end points of the gradient. Point holds integers, so fractional
        /// positions cannot be stored here.
        /// </summary>
        private Point _StartPoint;
        private Point _EndPoint;
        #endregion //Fields

        #region Properties
        public BrushTypes BrushType
        {
            get { return BrushTypes.Gradient; }
        }

        /// <summary>
        /// Returns the collection of GradientStopInfos which alter the look and appearance of this brush.
        /// </summary>
        public ObservableCollection<GradientStopInfo> GradientStopInfos
        {
            get { return _GradientStopInfos; }
        }

        /// <summary>
        /// A relative point buffer that defines where the gradient definition starts.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                return _StartPoint;
            }

            set
            {
                // A change is raised only when the value really differs, which avoids redundant
                // redraws.
                if (_StartPoint != value)
                {
                    _StartPoint = value;
                    OnPropertyChanged("StartPoint");
                }
            }
        }

        /// <summary>
        /// A relative point buffer that defines where the gradient definition ends.
        /// </summary>
        public Point EndPoint
        {
            get
            {
                return _EndPoint;
            }

            set
            {
                if (_EndPoint != value)
                {
                    _EndPoint = value;
                    OnPropertyChanged("EndPoint");
                }
            }
        }
        #endregion //Properties
    }
}
