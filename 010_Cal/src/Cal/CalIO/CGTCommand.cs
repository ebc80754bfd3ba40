namespace Cal.CalIO
{
    /// <summary>
    /// A colour library generation command: the command line handed to the library, the file
    /// extension of its output, and whether the output is a matrix plus 1D ramps.
    /// </summary>
    public class CGTCommand
    {
        public string Command { get; set; }
        public string Format { get; set; }
        public bool IsMatrixRamp { get; set; }
    }
}
