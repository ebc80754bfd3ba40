using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A value dragged on an interactive chart: the dependent path of its series and the new value.
    /// </summary>
    public class ChartValueChangedEventArgs : EventArgs
    {
        public string DependentPathName { get; private set; }
        public double NewDependentValue { get; private set; }

        public ChartValueChangedEventArgs(string dependentPathName, double newDependentValue)
        {
            DependentPathName = dependentPathName;
            NewDependentValue = newDependentValue;
        }
    }
}
