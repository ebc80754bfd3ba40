/*
 * Pairs a display name with a COLOR_TEMP value; both can be set freely.
 */
namespace ClientPlatform.Windows
{
    public class ColorTemp
    {
        public string Name { get; set; }
        public COLOR_TEMP Val { get; set; }
    }
}
