/*
 * Adds a settable DeltaEs, InterpDe, to SignalBasedNode; both constructors pass straight to the
 * matching base constructors.
 */
namespace Cal.CalIO
{
    public class ProfileSignalBasedNode : SignalBasedNode
    {
        public DeltaEs InterpDe { get; set; }

        public ProfileSignalBasedNode(double r, double g, double b, TargetingInfo targetInfo) : base(r, g, b, targetInfo) { }


        public ProfileSignalBasedNode(short redIndex, short greenIndex, short blueIndex, TargetingInfo targetInfo) : base(redIndex, greenIndex, blueIndex, targetInfo)
        {
        }

    }
}
