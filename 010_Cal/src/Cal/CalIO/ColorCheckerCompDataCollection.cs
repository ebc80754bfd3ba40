namespace Cal.CalIO
{
    /// <summary>
    /// The composite rows of a colour checker run: one row a patch.
    /// </summary>
    public class ColorCheckerCompDataCollection : CompositeDataCollection
    {
        readonly MeasureCollection measurements;

        internal ColorCheckerCompDataCollection(IColorspace theColorspace, MeasureCollection measurements)
        {
            this.measurements = measurements;
            _compositePoints = new ColorCheckerCompositeDataPoints { new CompositeDataPoint("", this) };
            FullColorspace = theColorspace;
            FullColorspace.TargetsChanged += FullColorspace_TargetsChanged;
        }

        public override void UpdateCompositePoints()
        {
            if (!_dataRequested)
            {
                return;
            }
            var rows = new ColorCheckerCompositeDataPoints();
            foreach (MeasureDataPoint point in measurements)
            {
                rows.Add(new CompositeDataPoint(point.Label, this, point, point.RedIndex, point.GreenIndex, point.BlueIndex, point.PC_Red, point.PC_Green, point.PC_Blue));
            }
            CompositePoints = rows;
        }

        /// <summary>
        /// A patch was measured (the one before the cursor's new position): the rows are rebuilt.
        /// </summary>
        public void UpdateCompositeData(MeasureDataPoint previous)
        {
            if (previous != null)
            {
                UpdateCompositePoints();
            }
        }
    }
}
