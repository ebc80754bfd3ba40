using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis Range Type enumeration- in a range, will a value function as a min value or a max value?
    /// </summary>
    public enum AxisRangeType
    {
        /// <summary>
        /// There are only two values: MinVal is 0 and MaxVal is 1.
        /// </summary>
        MinVal = 0,
        MaxVal
    }

}
