using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The dE cross-check window (its data context): one row per point of its data set, its label
    /// and the dE to every point in data set order (zero on the diagonal).
    /// </summary>
    public partial class DeltaE_CrossCheckVisuals : UserControl
    {
        public DeltaE_CrossCheckVisuals()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// The rows of a comparison matrix; a list cannot show a two-dimensional array itself.
    /// </summary>
    public class ComparisionRowsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PointComparision[,] matrix = value as PointComparision[,];
            List<PointComparision[]> rows = new List<PointComparision[]>();
            for (int i = 0; matrix != null && i < matrix.GetLength(0); i++)
            {
                PointComparision[] row = new PointComparision[matrix.GetLength(1)];
                for (int j = 0; j < row.Length; j++)
                    row[j] = matrix[i, j];
                rows.Add(row);
            }
            return rows;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
