/*
 * Builds a sleeve of extra points around the gray axis of an interpolated lookup table. For each
 * neighbouring pair of gray levels, it creates the six off-diagonal cube corners between the two
 * gray points. Each corner's output mixes the lower and higher gray outputs, and it is written
 * into the shared dictionary unless a calibrated point already holds that index.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;


namespace Cal.CalIO
{


internal static class Filter_SleeveGrayscale
{


/// <summary>
/// Pairs are taken in array order. Every listed gray level must already be a key in
/// interpolatedLUT, because the dictionary indexer throws KeyNotFoundException otherwise.
/// </summary>
public static void AddSleeve(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] aboveBlackPoints)
{
  // The loop stops one short of the end so that idx + 1 stays in range, and an array with fewer
  // than two entries adds nothing.
  for (int idx = 0; idx < aboveBlackPoints.Length - 1; idx++)
  {
    ulong lowLutIndex = Colorspace.EncodeRGB_Index(aboveBlackPoints[idx], aboveBlackPoints[idx], aboveBlackPoints[idx]);
    ulong highLutIndex = Colorspace.EncodeRGB_Index(aboveBlackPoints[idx + 1], aboveBlackPoints[idx + 1], aboveBlackPoints[idx + 1]);

    Interpolation_LUT_Point lowPoint = interpolatedLUT[lowLutIndex];
    Interpolation_LUT_Point highPoint = interpolatedLUT[highLutIndex];
    // The six colour-shifted points are added, one set per neighbouring gray pair.
    CheckUpdatePoint(GamutColor.Red, interpolatedLUT, lowPoint, highPoint);
    CheckUpdatePoint(GamutColor.Green, interpolatedLUT, lowPoint, highPoint);
    CheckUpdatePoint(GamutColor.Blue, interpolatedLUT, lowPoint, highPoint);
    CheckUpdatePoint(GamutColor.Cyan, interpolatedLUT, lowPoint, highPoint);
    CheckUpdatePoint(GamutColor.Magenta, interpolatedLUT, lowPoint, highPoint);
    CheckUpdatePoint(GamutColor.Yellow, interpolatedLUT, lowPoint, highPoint);
  }
}


private static void CheckUpdatePoint(GamutColor color, Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, Interpolation_LUT_Point lowPoint, Interpolation_LUT_Point highPoint)
{
  RGB_Lut_Triplet colorTiplet;
  switch (color)
  {
    // A channel takes the high gray point's value where the colour lights that channel and the low
    // point's value elsewhere. So Red is (high R, low G, low B) and Yellow is (high R, high G, low
    // B).
    case GamutColor.Red: colorTiplet = new RGB_Lut_Triplet(highPoint.RedValue, lowPoint.GreenValue, lowPoint.BlueValue); break;
    case GamutColor.Green: colorTiplet = new RGB_Lut_Triplet(lowPoint.RedValue, highPoint.GreenValue, lowPoint.BlueValue); break;
    case GamutColor.Blue: colorTiplet = new RGB_Lut_Triplet(lowPoint.RedValue, lowPoint.GreenValue, highPoint.BlueValue); break;
    case GamutColor.Cyan: colorTiplet = new RGB_Lut_Triplet(lowPoint.RedValue, highPoint.GreenValue, highPoint.BlueValue); break;
    case GamutColor.Magenta: colorTiplet = new RGB_Lut_Triplet(highPoint.RedValue, lowPoint.GreenValue, highPoint.BlueValue); break;
    case GamutColor.Yellow: colorTiplet = new RGB_Lut_Triplet(highPoint.RedValue, highPoint.GreenValue, lowPoint.BlueValue); break;
    default: throw new ArgumentOutOfRangeException(nameof(color));
  }

  // Only each gray point's red index is used, for all three axes. With gray indices 10 and 20, Red
  // lands at (20, 10, 10) and Cyan at (10, 20, 20).
  ulong newIndex = GetPointIndex(color, lowPoint.RedIndex, highPoint.RedIndex);
  ushort indexRed, indexGreen, indexBlue;
  Colorspace.DecodeIndexRGB(newIndex, out indexRed, out indexGreen, out indexBlue);

  Interpolation_LUT_Point newPoint = new Interpolation_LUT_Point(indexRed, indexGreen, indexBlue, colorTiplet);
  // An entry whose CalibratedData is true is kept, an uncalibrated one is replaced, and a missing
  // one is added.
  if (interpolatedLUT.ContainsKey(newIndex))
  {
    if (interpolatedLUT[newIndex].CalibratedData == false)
      interpolatedLUT[newIndex] = newPoint;
  }
  else
    interpolatedLUT.Add(newIndex, newPoint);
}


/// <summary>
/// The channel choice mirrors CheckUpdatePoint, so each point's position matches its output
/// triplet.
/// </summary>
private static ulong GetPointIndex(GamutColor color, ushort lowIndex, ushort highInex)
{
  switch (color)
  {
    case GamutColor.Red: return Colorspace.EncodeRGB_Index(highInex, lowIndex, lowIndex);
    case GamutColor.Green: return Colorspace.EncodeRGB_Index(lowIndex, highInex, lowIndex);
    case GamutColor.Blue: return Colorspace.EncodeRGB_Index(lowIndex, lowIndex, highInex);
    case GamutColor.Cyan: return Colorspace.EncodeRGB_Index(lowIndex, highInex, highInex);
    case GamutColor.Magenta: return Colorspace.EncodeRGB_Index(highInex, lowIndex, highInex);
    case GamutColor.Yellow: return Colorspace.EncodeRGB_Index(highInex, highInex, lowIndex);
    default: throw new ArgumentOutOfRangeException(nameof(color));
  }
}


} // class Filter_SleeveGrayscale


} // namespace Cal.CalIO
