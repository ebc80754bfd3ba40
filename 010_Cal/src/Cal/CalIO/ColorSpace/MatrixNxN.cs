namespace Cal.CalIO.ColorSpace
{
    /// <summary>
    /// A rows x columns matrix of doubles, zero filled.
    /// </summary>
    public class MatrixNxN
    {
        private readonly double[,] values;

        public MatrixNxN(int rows, int columns)
        {
            values = new double[rows, columns];
        }

        public double this[int row, int column]
        {
            get { return values[row, column]; }
            set { values[row, column] = value; }
        }
    }
}
