namespace Cal.CalIO
{
    /// <summary>
    /// The single control that sets a display's light output, aimed at a target luminance.
    /// </summary>
    public class LuminanceChannelControl : ChannelControls
    {
        public LuminanceChannelControl(IAutomatiableControlDescription channelInfo) : base("Luminance", 1.0, channelInfo)
        {
        }
    }
}
