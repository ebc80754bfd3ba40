namespace Cal.CalIO
{
    /// <summary>
    /// Display ids of the supported-displays list that callers pick by kind; DirectHardware is
    /// the id the workstation hardware factory answers with its direct display.
    /// </summary>
    public enum DisplayTypes
    {
        DirectHardware = 38
    }

    /// <summary>
    /// Source ids of the supported-sources list; DirectHardware is the id the workstation
    /// hardware factory answers with its direct pattern source.
    /// </summary>
    public enum SourceTypes
    {
        DirectHardware = 26
    }

    /// <summary>
    /// Instance number under which hardware is added to a context manager.
    /// </summary>
    public enum AttachType
    {
        ATTACHED_TO_PLATFORM = 1
    }

    /// <summary>
    /// Meter gamma choices handed to the serial meter inventory.
    /// </summary>
    public enum IO_MeterGammaOptions_Values
    {
        Gamma_2_2
    }
}
