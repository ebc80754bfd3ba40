/*
 * Picks a saturation source from the description's InputType. Bit and Percent get generated
 * percentage steps, and the two hardware types replay stored point tables. RGB_Spaced and
 * AwaitPanelStatus each get their own source type.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public static class SaturationSourceFactory
    {
        public static IBaseSaturationSource GetSaturationSource(SourceSaturationDescription sourceData)
        {
            switch(sourceData.InputType)
            {
                case SourceInputType.Bit:
                case SourceInputType.Percent:
                    return new PercentBaseSaturationSource(sourceData);

                case SourceInputType.HardwareColorSet:
                case SourceInputType.HardwareAllInOne:
                    return new HardwiredSaturationSource(sourceData);

                case SourceInputType.RGB_Spaced:
                    return new RGB_SpacedSaturationSource(sourceData);

                case SourceInputType.AwaitPanelStatus:
                    return new GamutReferencedSaturationSource(sourceData);

                // Any other input type ignores sourceData and returns a hardwired source for the
                // first entry of Get100PercentOnly.
                default:
                    return new HardwiredSaturationSource(SourceSaturationDescription.Get100PercentOnly()[0]);
            }
        }
    }
}
