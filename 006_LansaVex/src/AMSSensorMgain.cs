namespace LansaVex
{
    /// <summary>
    /// Gain register values of the built-in AMS sensor.
    /// </summary>
    public enum AMSSensorMgain
    {
        /// <summary>The gain the boards with the sensor use (AGAIN 0x04).</summary>
        Mval25x = 0x04
    }
}
