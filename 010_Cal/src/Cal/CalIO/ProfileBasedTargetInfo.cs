/*
 * Defines a targeting-info variant that adds no members of its own and only forwards its
 * constructor arguments to the base.
 */
namespace Cal.CalIO
{
    public class ProfileBasedTargetInfo : TargetingInfo
    {
        /// <summary>
        /// The base constructor's last argument is always null here, so callers of this constructor
        /// cannot supply it.
        /// </summary>
        public ProfileBasedTargetInfo(bool is8Bit,
                                        bool isVideo,
                                        double minY,
                                        double peakY,
                                        IOptions targetOptions)
            : base(is8Bit, isVideo, minY, peakY, targetOptions, null)
        { }
    }
}
