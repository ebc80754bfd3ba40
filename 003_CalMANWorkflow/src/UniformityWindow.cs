/*
 * Child window for the Uniformity run type with no chart subtype. It binds the uniformity data set
 * and the grid column and row counts from the window's context. It adds a show-to-center-error
 * check box to the window's check-box list, after restoring that box's state from the saved data
 * passed to the constructor.
 */
using CalBinding;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class UniformityWindow : ChildWindow
    {
        /// <summary>
        /// One box per window, readonly so the instance that is restored is the same one that is
        /// listed.
        /// </summary>
        private readonly CheckBoxProperty _CenterErrorProp = new CheckBoxProperty(CheckBoxTypes.ShowToCenterError);
        public CheckBoxProperty CenterErrorProp { get { return _CenterErrorProp; } }

        public UniformityWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.UNIFORMITY, parent, restoreData, new ChartSubType[] { ChartSubType.NOSUBTYPE }, RunType.Uniformity)
        {
            // Restored before being added to CheckBoxProps, so the box is already in its saved
            // state when it is listed.
            CenterErrorProp.RestoreData(restoreData);
            // Paths resolve against childWindowContext, so later changes to the context's data or
            // options flow into these properties.
            base.SetBinding(UniformityDataProperty, new Binding("ChildCalContext.Data.UniformityData") { Source = childWindowContext });
            base.SetBinding(ColsProperty, new Binding("ChildCalContext.Options.UniformityColumns") { Source = childWindowContext });
            base.SetBinding(RowsProperty, new Binding("ChildCalContext.Options.UniformityRows") { Source = childWindowContext });

            CheckBoxProps.CheckBoxes.Add(CenterErrorProp);
        }


        #region DP
        /// <summary>
        /// Registered with UniformityWindow as owner, so it is separate from ANSIWindow's property
        /// of the same name.
        /// </summary>
        private static readonly SimpleDependencyProperty UniformityDataProperty = SimpleDependencyProperty.Register("UniformityData",
            typeof(UniformityDataSet), typeof(UniformityWindow));

        public UniformityDataSet UniformityData
        {
            get { return (UniformityDataSet)GetValue(UniformityWindow.UniformityDataProperty); }
            set { SetValue(UniformityWindow.UniformityDataProperty, value); }
        }


        /// <summary>
        /// Grid column count from UniformityColumns; the getter casts, so the stored value must be
        /// an int.
        /// </summary>
        private static readonly SimpleDependencyProperty ColsProperty = SimpleDependencyProperty.Register("Cols",typeof(int), typeof(UniformityWindow));
        public int Cols
        {
            get
            {
                return (int) GetValue(UniformityWindow.ColsProperty);
            }
            set
            {
                base.SetValue(UniformityWindow.ColsProperty, value);
            }
        }

        /// <summary>
        /// Grid row count from UniformityRows; it mirrors Cols.
        /// </summary>
        private static readonly SimpleDependencyProperty RowsProperty = SimpleDependencyProperty.Register("Rows", typeof(int), typeof(UniformityWindow));
        public int Rows
        {
            get
            {
                return (int)GetValue(UniformityWindow.RowsProperty);
            }
            set
            {
                base.SetValue(UniformityWindow.RowsProperty, value);
            }
        }
        #endregion
    }
}
