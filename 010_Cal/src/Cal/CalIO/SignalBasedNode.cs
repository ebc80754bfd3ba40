/*
 * Builds a node from RGB signal codes and caches their XYZ, recomputed by SetGamutGamma. The
 * double and ushort constructors only convert to short codes and chain to the short constructor.
 */
namespace Cal.CalIO
{
    public class SignalBasedNode : BaseINN_Node
    {
        /// <summary>
        /// Percentages become codes through GetBitFromPercentAllowOutOfRange with its third
        /// argument false, then are cast to short.
        /// </summary>
        public SignalBasedNode(double r, double g, double b, TargetingInfo targetInfo) : this((short)Utility.GetBitFromPercentAllowOutOfRange(r, targetInfo.Is8Bit, false), (short)Utility.GetBitFromPercentAllowOutOfRange(g, targetInfo.Is8Bit, false), (short)Utility.GetBitFromPercentAllowOutOfRange(b, targetInfo.Is8Bit, false), targetInfo) { }
        /// <summary>
        /// Codes above 32767 wrap negative in the cast to short.
        /// </summary>
        public SignalBasedNode(ushort redIndex, ushort greenIndex, ushort blueIndex, TargetingInfo targetInfo) : this((short)redIndex, (short)greenIndex, (short)blueIndex, targetInfo) { }
        public SignalBasedNode(short redIndex, short greenIndex, short blueIndex, TargetingInfo targetInfo) : base(targetInfo.TargetOptions.GamutCoordinates, targetInfo.TargetOptions.GammaController, targetInfo.IsVideoLevels, targetInfo.MinY, targetInfo.ReferenceY)
        {
            SignalR = redIndex;
            SignalG = greenIndex;
            SignalB = blueIndex;

            // Negative short codes wrap when cast to ushort, so SignalIndex and the percentages
            // below can disagree for them.
            SignalIndex = Colorspace.EncodeRGB_Index((ushort)SignalR, (ushort)SignalG, (ushort)SignalB);

            var redSig = Utility.GetPercentActualFromBit(SignalR, targetInfo.Is8Bit, IsVideo) / 100;
            var greenSig = Utility.GetPercentActualFromBit(SignalG, targetInfo.Is8Bit, IsVideo) / 100;
            var blueSig = Utility.GetPercentActualFromBit(SignalB, targetInfo.Is8Bit, IsVideo) / 100;
            // Dividing by 100 and multiplying back leaves RGBtoXYZ_ receiving 0–100 percentages,
            // not the 0–1 signals ColorValueBasedNode passes to its converter.
            signalXYZ = Formulas.RGBtoXYZ_(new StimulusRGB(redSig * 100, greenSig * 100, blueSig * 100), Gamut, Gamma, MinY, MaxY);
        }

        /// <summary>
        /// Runs after the base call so the recompute uses the gamut, gamma and bit depth just
        /// supplied.
        /// </summary>
        public override void SetGamutGamma(CalGamut gamut, IGammaFormula gammaFormula, bool is8Bit)
        {
            base.SetGamutGamma(gamut, gammaFormula, is8Bit);
            var redSig = Utility.GetPercentActualFromBit(SignalR, is8Bit, IsVideo) / 100;
            var greenSig = Utility.GetPercentActualFromBit(SignalG, is8Bit, IsVideo) / 100;
            var blueSig = Utility.GetPercentActualFromBit(SignalB, is8Bit, IsVideo) / 100;
            signalXYZ = Formulas.RGBtoXYZ_(new StimulusRGB(redSig * 100, greenSig * 100, blueSig * 100), Gamut, Gamma, MinY, MaxY);
        }
    }
}
