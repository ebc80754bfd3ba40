using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A panel's place on its page: position, size, stacking order and lock.
    /// </summary>
    public class BaseChildWindowProperties : PropertiesControlVM, ILockerProperty
    {
        private const string LOCKED_KEY = "IsLocked";

        public ChildWindowBaseVM ChildContext { get; private set; }

        public BaseChildWindowProperties(ChildWindowBaseVM childContext)
        {
            ChildContext = childContext;
            DisplayName = Localizer.LOC("POSITION");
        }

        private double _Left;
        public double Left { get { return _Left; } set { if (_Left != value) { _Left = value; OnPropertyChanged("Left"); } } }

        private double _Top;
        public double Top { get { return _Top; } set { if (_Top != value) { _Top = value; OnPropertyChanged("Top"); } } }

        private double _ChildWidth = double.NaN;
        public double ChildWidth { get { return _ChildWidth; } set { if (!_ChildWidth.Equals(value)) { _ChildWidth = value; OnPropertyChanged("ChildWidth"); } } }

        private double _ChildHeight = double.NaN;
        public double ChildHeight { get { return _ChildHeight; } set { if (!_ChildHeight.Equals(value)) { _ChildHeight = value; OnPropertyChanged("ChildHeight"); } } }

        private int _ChildZIndex;
        public int ChildZIndex { get { return _ChildZIndex; } set { if (_ChildZIndex != value) { _ChildZIndex = value; OnPropertyChanged("ChildZIndex"); } } }

        private bool _IsLocked;
        public bool IsLocked { get { return _IsLocked; } set { if (_IsLocked != value) { _IsLocked = value; OnPropertyChanged("IsLocked"); } } }

        /// <summary>
        /// Position and size come from the saved panel's attributes, the lock from its
        /// properties.
        /// </summary>
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            Left = restoreData.Left;
            Top = restoreData.Top;
            ChildWidth = restoreData.Width;
            ChildHeight = restoreData.Height;
            ChildZIndex = restoreData.ZIndex;
            ChildWindowSavedProperty node;
            bool locked;
            if (restoreData.Properties.TryFindNode(LOCKED_KEY, out node) && bool.TryParse(node.Value, out locked))
            {
                IsLocked = locked;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(LOCKED_KEY, IsLocked.ToString());
        }
    }
}
