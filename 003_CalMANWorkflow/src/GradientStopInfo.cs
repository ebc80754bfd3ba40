using System;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Describes a single gradient marker that may be used in a <see cref="LinearGradientBrushInfo"/> class.
    /// </summary>
    public class GradientStopInfo : SolidBrushInfo
    {
        #region Dependency Properties
        /// <summary>
        /// Offset is a dependency property, like Color in the base class, so a stop's position and
        /// color can both be bound.
        /// </summary>
        public static readonly SimpleDependencyProperty OffsetProperty =
          SimpleDependencyProperty.Register("Offset", typeof(double), typeof(GradientStopInfo));
        #endregion //Dependency Properties

        #region Properties
        /// <summary>
        /// Returns the relative buffer of the location of this marker in relation to other markers.
        /// </summary>
        public Double Offset
        {

            get
            {
                return (double)GetValue(OffsetProperty);
            }

            set
            {
                SetValue(OffsetProperty, value);
            }
        }
        #endregion //Properties
    }
}
