/*
 * Builds a node from three code values and caches the XYZ they map to under the node's gamut and
 * gamma, recomputing it when SetGamutGamma is called.
 */
namespace Cal.CalIO
{
    public class ColorValueBasedNode : BaseINN_Node
    {
        public ColorValueBasedNode(short redIndex, short greenIndex, short blueIndex, TargetingInfo targetInfo) : base(targetInfo.TargetOptions.GamutCoordinates, targetInfo.TargetOptions.GammaController, targetInfo.IsVideoLevels, targetInfo.MinY, targetInfo.ReferenceY)
        {
            ValueR = redIndex;
            ValueG = greenIndex;
            ValueB = blueIndex;
            // The ushort casts wrap negative codes, so -1 becomes 65535 in ValueIndex while the
            // percentage conversion below still sees -1.
            ValueIndex = Colorspace.EncodeRGB_Index((ushort)ValueR, (ushort)ValueG, (ushort)ValueB);

            // Each code becomes a percentage using IsVideo, then a 0–1 signal for
            // ConvertSignalStimToTargetXYZ.
            var redSig = Utility.GetPercentActualFromBit(ValueR, targetInfo.Is8Bit, IsVideo) / 100;
            var greenSig = Utility.GetPercentActualFromBit(ValueG, targetInfo.Is8Bit, IsVideo) / 100;
            var blueSig = Utility.GetPercentActualFromBit(ValueB, targetInfo.Is8Bit, IsVideo) / 100;
            valueXYZ = Formulas.ConvertSignalStimToTargetXYZ(new StimulusRGB(redSig, greenSig, blueSig), Gamut, Gamma, MinY, MaxY);
        }

        /// <summary>
        /// The base call comes first because the recompute reads Gamut, Gamma, MinY and MaxY
        /// afterwards; is8Bit replaces the bit depth used at construction.
        /// </summary>
        public override void SetGamutGamma(CalGamut gamut, IGammaFormula gammaFormula, bool is8Bit)
        {
            base.SetGamutGamma(gamut, gammaFormula, is8Bit);
            var redSig = Utility.GetPercentActualFromBit(ValueR, is8Bit, IsVideo) / 100;
            var greenSig = Utility.GetPercentActualFromBit(ValueG, is8Bit, IsVideo) / 100;
            var blueSig = Utility.GetPercentActualFromBit(ValueB, is8Bit, IsVideo) / 100;

            valueXYZ = Formulas.ConvertSignalStimToTargetXYZ(new StimulusRGB(redSig, greenSig, blueSig), Gamut, Gamma, MinY, MaxY);
        }

    }
}
