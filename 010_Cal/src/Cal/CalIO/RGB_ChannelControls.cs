/*
 * Channel controls that bind an automatable display adjustment to a named target. RGB controls
 * carry a luminance type, a gamut colour and a bit level; HSL controls carry a hue, saturation or
 * luminance channel. Each builds its base name from these parts. For example, Red, Red and level
 * 128 give "Red Red-128".
 */
using CalAppPlatform;
using System;

namespace Cal.CalIO
{

    public class RGB_ChannelControl : ChannelControls
    {
        public LuminanceTypes ChannelLuminanceType { get; private set; }
        public GamutColor Color { get; private set; }
        public int Level { get; private set; }

        public RGB_ChannelControl(LuminanceTypes luminanceType, GamutColor color, int level, double leveltargetPercent, IAutomatiableControlDescription channelInfo) : 
            base(luminanceType.ToString() + " " + color.ToString() + "-" + level.ToString(), leveltargetPercent, channelInfo)
        {
            this.ChannelLuminanceType = luminanceType;
            this.Color = color;
            this.Level = level;
        }

        public RGB_ChannelControl(LuminanceTypes luminanceType, GamutColor color, int level, double leveltargetPercent, IAutomatiableControlDescription channelInfo, double threshold) :
           base(luminanceType.ToString() + " " + color.ToString() + "-" + level.ToString(), leveltargetPercent, channelInfo, threshold)
        {
            this.ChannelLuminanceType = luminanceType;
            this.Color = color;
            this.Level = level;
        }

        /// <summary>
        /// Renames the control along with its level, so the name always ends in the current level.
        /// </summary>
        public void UpdateLevel(int level)
        {
            this.Level = level;
            this.Name = this.ChannelLuminanceType.ToString() + " " + this.Color.ToString() + "-" + level.ToString();
        }
    }

    internal class HSL_ChannelControl : ChannelControls
    {
        public HSL_Channels HSL_Type { get; private set; }
        public GamutColor Color { get; private set; }
        /// <summary>
        /// The target percent is fixed at 1.0 and the threshold depends on the channel;
        /// ReactivatePercent is then set to 1.1.
        /// </summary>
        public HSL_ChannelControl(HSL_Channels hsl_Type, GamutColor color, IAutomatiableControlDescription channelInfo) : 
            base(hsl_Type.ToString() + " " + color.ToString(), 1.0, channelInfo, HSL_ChannelControl.GetThreshold(hsl_Type))
        {
            this.HSL_Type = hsl_Type;
            this.Color = color;
            this.ReactivatePercent = 1.1;
        }

        /// <summary>
        /// Hue uses a threshold of 0.3 and saturation uses 0.1. Luminance keeps the default that
        /// ObservedDisplayStepResponse gives for a 1.0 target.
        /// </summary>
        private static double GetThreshold(HSL_Channels hsl_Type)
        {
            var response = ObservedDisplayStepResponse.GetThreshold(1.0, false);
            switch (hsl_Type)
            {
                case HSL_Channels.Hue:
                    response = 0.3;
                    break;
                case HSL_Channels.Saturation:
                    response = .1;
                    break;
                case HSL_Channels.Luminance:
                    break;
            }
            return response;
        }

        /// <summary>
        /// For hue and saturation the distance is the step's absolute DistanceFromTarget; luminance
        /// uses the base calculation.
        /// </summary>
        protected override double CalculatePercentDistance(ScaleStep lastStep)
        {
            switch (this.HSL_Type)
            {
                case HSL_Channels.Hue:
                    return Math.Abs(lastStep.DistanceFromTarget);
                case HSL_Channels.Saturation:
                    return Math.Abs(lastStep.DistanceFromTarget);
                default:
                    return base.CalculatePercentDistance(lastStep);
            }
        }
    }
}
