using System;
using System.ComponentModel;
using System.Globalization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A pass/fail statement: a data field ("Provider.Property") compared with a value. A
    /// statement without a field is always true. Numbers compare as numbers, other text by
    /// equality only.
    /// </summary>
    public class PassFailDataFieldEvaluator : ILogicComponent
    {
        public const string NODE_NAME = "PassFailDataFieldEvaluator";
        private const string FIELD_KEY = "DataField";
        private const string OPERATOR_KEY = "Operator";
        private const string VALUE_KEY = "Value";

        private readonly CalAppContext appContext;
        private readonly WorkflowBase parentWorkflow;
        private readonly WorkflowComponent containingComponent;

        public event PropertyChangedEventHandler PropertyChanged;

        public PassFailDataFieldEvaluator(CalAppContext appContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent, ChildWindowSaved restoreData)
        {
            this.appContext = appContext;
            this.parentWorkflow = parentWorkflow;
            this.containingComponent = containingComponent;
            Operator = ComparisonOperators.Equal;
            ReEval();
        }

        public string DataField { get; set; }
        public ComparisonOperators Operator { get; set; }
        public string CompareValue { get; set; }

        private bool _IsTrue = true;
        public bool IsTrue
        {
            get { return _IsTrue; }
            private set
            {
                if (_IsTrue != value)
                {
                    _IsTrue = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("IsTrue"));
                    }
                }
            }
        }

        public void ReEval()
        {
            if (String.IsNullOrWhiteSpace(DataField))
            {
                IsTrue = true;
                return;
            }
            CalContext context = containingComponent != null ? containingComponent.GetSelectedContext() : appContext.CurrentIOContext;
            string fieldValue;
            if (!ActionBase.TryGetDataFieldValueAsString(new BasicDataFieldProviderSource(appContext, context), DataField, out fieldValue))
            {
                IsTrue = false;
                return;
            }
            IsTrue = Compare(fieldValue, Operator, CompareValue ?? "");
        }

        /// <summary>
        /// For example "5.2" GreaterThan "5" is true; "abc" GreaterThan "abd" is false, since text
        /// only compares for equality.
        /// </summary>
        public static bool Compare(string left, ComparisonOperators op, string right)
        {
            double leftNumber, rightNumber;
            if (double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out leftNumber)
                && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out rightNumber))
            {
                switch (op)
                {
                    case ComparisonOperators.Equal: return leftNumber == rightNumber;
                    case ComparisonOperators.NotEqual: return leftNumber != rightNumber;
                    case ComparisonOperators.GreaterThan: return leftNumber > rightNumber;
                    case ComparisonOperators.LessThan: return leftNumber < rightNumber;
                    case ComparisonOperators.EqualGreaterThan: return leftNumber >= rightNumber;
                    case ComparisonOperators.EqualLessThan: return leftNumber <= rightNumber;
                }
            }
            switch (op)
            {
                case ComparisonOperators.Equal: return left == right;
                case ComparisonOperators.NotEqual: return left != right;
            }
            return false;
        }

        public ChildWindowSavedProperty GetSavedPropertyNode()
        {
            ChildWindowSavedProperty node = new ChildWindowSavedProperty(NODE_NAME, "");
            node.NestedProperties.AddNode(FIELD_KEY, DataField);
            node.NestedProperties.AddNode(OPERATOR_KEY, Operator.ToString());
            node.NestedProperties.AddNode(VALUE_KEY, CompareValue);
            return node;
        }

        public void RestoreData(ChildWindowSavedProperty node)
        {
            ChildWindowSavedProperty part;
            if (node.NestedProperties.TryFindNode(FIELD_KEY, out part))
            {
                DataField = part.Value;
            }
            ComparisonOperators op;
            if (node.NestedProperties.TryFindNode(OPERATOR_KEY, out part) && CalAppPlatform.AppUtility.EnumTryParse(part.Value, out op))
            {
                Operator = op;
            }
            if (node.NestedProperties.TryFindNode(VALUE_KEY, out part))
            {
                CompareValue = part.Value;
            }
            ReEval();
        }

        public ILogicComponent Copy()
        {
            PassFailDataFieldEvaluator copy = new PassFailDataFieldEvaluator(appContext, parentWorkflow, containingComponent, null);
            copy.RestoreData(GetSavedPropertyNode());
            return copy;
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }
    }

    /// <summary>
    /// Builds a saved statement back.
    /// </summary>
    public static class LogicHelper
    {
        public static ILogicComponent BuildLogicComponent(ChildWindowSavedProperty node, ChildWindowBaseVM context)
        {
            PassFailDataFieldEvaluator statement = new PassFailDataFieldEvaluator(context.TheAppContext, context.ParentWorkflow, context.ContainingComponent, null);
            statement.RestoreData(node);
            return statement;
        }
    }
}
