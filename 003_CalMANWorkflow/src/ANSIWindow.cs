/*
 * Child window for the Set_Uniform run type with no chart subtype. It ties three dependency
 * properties to the window's context: the uniformity data set and the configured grid column and
 * row counts. The base constructor receives the window type, sub-type list and run type. The
 * bindings are then attached, so the properties follow later changes to the context's data and
 * options.
 */
using CalBinding;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ANSIWindow : ChildWindow
    {
        public ANSIWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.ANSI, parent, restoreData,new ChartSubType[] { ChartSubType.NOSUBTYPE }, RunType.Set_Uniform)
        {
            // Each path is resolved against childWindowContext, so replacing ChildCalContext or
            // its Data or Options updates these properties through the binding.
            base.SetBinding(UniformityDataProperty, new Binding("ChildCalContext.Data.UniformityData") { Source = childWindowContext });
            base.SetBinding(ColsProperty, new Binding("ChildCalContext.Options.UniformityColumns") { Source = childWindowContext });
            base.SetBinding(RowsProperty, new Binding("ChildCalContext.Options.UniformityRows") { Source = childWindowContext });
        }


        #region DP
        /// <summary>
        /// Registered with ANSIWindow as owner, so it is a separate property from the same-named
        /// one on UniformityWindow.
        /// </summary>
        private static readonly SimpleDependencyProperty UniformityDataProperty = SimpleDependencyProperty.Register("UniformityData",
            typeof(UniformityDataSet), typeof(ANSIWindow));

        public UniformityDataSet UniformityData
        {
            get { return (UniformityDataSet)GetValue(ANSIWindow.UniformityDataProperty); }
            set { SetValue(ANSIWindow.UniformityDataProperty, value); }
        }


        /// <summary>
        /// Column count of the uniformity grid, bound from UniformityColumns; the getter casts, so
        /// the stored value must be an int.
        /// </summary>
        private static readonly SimpleDependencyProperty ColsProperty = SimpleDependencyProperty.Register("Cols", typeof(int), typeof(ANSIWindow));
        public int Cols
        {
            get
            {
                return (int)GetValue(ANSIWindow.ColsProperty);
            }
            set
            {
                base.SetValue(ANSIWindow.ColsProperty, value);
            }
        }

        /// <summary>
        /// Row count of the uniformity grid, bound from UniformityRows; it mirrors Cols.
        /// </summary>
        private static readonly SimpleDependencyProperty RowsProperty = SimpleDependencyProperty.Register("Rows", typeof(int), typeof(ANSIWindow));
        public int Rows
        {
            get
            {
                return (int)GetValue(ANSIWindow.RowsProperty);
            }
            set
            {
                base.SetValue(ANSIWindow.RowsProperty, value);
            }
        }
        #endregion
    }



}
