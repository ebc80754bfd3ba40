/*
 * Holds a 3D color lookup table of RGB triplets keyed by encoded red, green and blue indices, and
 * answers queries for any index. The constructor copies every assigned point into a dictionary,
 * then checks that each combination of the given grid coordinates has an entry, throwing
 * otherwise. A query returns the stored triplet when its encoded key exists, and otherwise builds
 * the eight corner points around it from the grid and interpolates between them.
 */
using System;
using System.Collections.Generic;

namespace Valmenex.LorneBex
{
    public class SimpleFixedGridInterpolation
    {
        protected ushort[] GridPoints;

        protected Dictionary<ulong, Interpolation_LUT_Point> InterpolatedLUT = new Dictionary<ulong, Interpolation_LUT_Point>();
        public SimpleFixedGridInterpolation(IEnumerable<I3D_LUT_Point> assignedLutVals, ushort[] gridPoints)
        {
            GridPoints = gridPoints;
            foreach (var vals in assignedLutVals)
            {
                var assignedVal = new Interpolation_LUT_Point(vals.LutspaceIndex, new RGB_Lut_Triplet(vals.RedValue, vals.GreenValue, vals.BlueValue));
                // Dictionary.Add throws on a repeated key, so each assigned point needs a distinct
                // LutspaceIndex; points off the grid are accepted and stored too.
                InterpolatedLUT.Add(vals.LutspaceIndex, assignedVal);
            }
            //Verify that we have the specific number of points assigned
            foreach (var redLoopIndex in GridPoints)
            {
                foreach (var greenLoopIndex in GridPoints)
                {
                    foreach (var blueLoopIndex in GridPoints)
                    {
                        // The three nested loops check n cubed keys for n grid values, for example
                        // 17 values give 4913 required entries.
                        var keyVal = Colorspace.EncodeRGB_Index(redLoopIndex, greenLoopIndex, blueLoopIndex);
                        if (!InterpolatedLUT.ContainsKey(keyVal))
                        {
                            throw new Exception("Grid is not fully populated");
                        }
                    }
                }
            }
        }

        public RGB_Lut_Triplet GetInterpolateTriplet(ushort redIndex, ushort greenIndex, ushort blueIndex)
        {
            RGB_Lut_Triplet response;
            var keyIndexValue = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
            //First see if this index location is already in our array, if so, just use this value without
            //interpolating our value
            if (InterpolatedLUT.ContainsKey(keyIndexValue))
            {
                // Exact hits skip interpolation, including assigned points that lie between grid
                // lines.
                response = InterpolatedLUT[keyIndexValue].Values;
            }
            else
            {
                //Otherwise, interpolate our value
                response = DoGetInterpolateTriplet(redIndex, greenIndex, blueIndex);
            }
            return response;
        }

        /// <summary>
        /// Runs only for keys not in the table; the constructor's full-grid check has already
        /// confirmed that every grid-corner key is present.
        /// </summary>
        protected RGB_Lut_Triplet DoGetInterpolateTriplet(ushort redIndex, ushort greenIndex, ushort blueIndex)
        {
            //Setup our 8-Point grid around our point in question...
            FixedDimension_Adaptive3DSpline.SetupInterpolation(InterpolatedLUT,
                redIndex, greenIndex, blueIndex, GridPoints,
                out var point000,
                out var point001,
                out var point010,
                out var point011,
                out var point100,
                out var point101,
                out var point110,
                out var point111);
            //Iterpolate our point            
            var sepVal = Adaptive3dSpline.InterpolateValue(point000, point001, point010, point011,
                point100, point101, point110, point111, redIndex, greenIndex, blueIndex, true);
            return sepVal;
        }
    }
}
