using System.Drawing;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Describes a solid brush type which is most useful when it needs to be instantiated in XAML and reconstituted in a 
    /// bindable manner in a view model.
    /// </summary>
    public class SolidBrushInfo : SimpleDependencyObject, IBrushInfo
    {
        #region Dependency Properties
        /// <summary>
        /// The stored value is a System.Drawing.Color, so Color can be the target of a binding, as
        /// LegendBoundColor does.
        /// </summary>
        public static readonly SimpleDependencyProperty ColorProperty =
           SimpleDependencyProperty.Register("Color", typeof(System.Drawing.Color), typeof(SolidBrushInfo));
        #endregion //Dependency Properties

        #region Properties
        /// <summary>
        /// Virtual so that derived types can report a different brush type; GradientStopInfo does
        /// not override it.
        /// </summary>
        public virtual BrushTypes BrushType
        {
            get { return BrushTypes.Solid; }
        }

        /// <summary>
        /// Returns the solid color for this brush.
        /// </summary>
        public Color Color
        {
            get
            {
                // The cast assumes a Color value was stored; it follows whatever the dependency
                // system returns when none has been set.
                return (Color)GetValue(ColorProperty);
            }

            set
            {
                SetValue(ColorProperty, value);
            }
        }
        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Creates an instance of this SolidBrushInfo.  The 'Color' property must be set if used in this manner.
        /// </summary>
        public SolidBrushInfo()
        {
        }

        /// <summary>
        /// Creates an instance with the specified color.
        /// </summary>
        /// <param name="color">The color to be used.</param>
        public SolidBrushInfo(Color color)
        {
            this.Color = color;
        }
        #endregion //Constructors
    }
}
