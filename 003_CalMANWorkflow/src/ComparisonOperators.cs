using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// results from use with BooleanResultsSchema
    /// </summary>
    public enum ComparisonOperators
    {
        /// <summary>
        /// Equal is 0, so an unset operator compares for equality.
        /// </summary>
        Equal = 0,
        NotEqual,
        GreaterThan,
        LessThan,
        EqualGreaterThan,
        EqualLessThan
    }
}
