using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis Type Enumeration: Range=Continuous Values, Categoty= Discreet Values, Log=Continuous Forwards and
    /// Backwards Values.
    /// </summary>
    public enum AxisType
    {
        /// <summary>
        /// Range is 0 and is the value of an unset field.
        /// </summary>
        Range = 0,
        Category,
        Log
    }

}
