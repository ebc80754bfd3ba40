using System.Collections.Generic;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Reads the cube points a Dolby Vision metadata update is built from: the fixed set it is
    /// given, up to the peak luminance, the way a cube volume read does.
    /// </summary>
    public class ReadWriteDolbyUpdate : MeterCommand
    {
        private readonly ReadCubeColorVolumeCommand volumeRead;

        public ReadWriteDolbyUpdate(List<ulong> cubePoints, double maxLuminance) : base(RunType.Cube, MeterCommandTypes.ReadDolby)
        {
            volumeRead = new ReadCubeColorVolumeCommand(cubePoints, maxLuminance);
        }

        public void DoIO(CalMeter[] meters, CubeDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            volumeRead.DoIO(meters, data, source, options, userPrompt, theContexts);
        }
    }
}
