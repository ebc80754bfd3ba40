namespace ClientPlatform
{
    /// <summary>
    /// The identifying fields read from a monitor's EDID block.
    /// </summary>
    public interface IEDID_Info
    {
        byte[] RawEDID { get; }
        string SerialNumber { get; set; }
        string Model { get; set; }
        string Manufacturer { get; set; }
        ushort ProductCode { get; set; }
        int Year { get; set; }
        int Week { get; set; }
    }
}
