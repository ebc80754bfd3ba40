/*
 * Builds the saturation-ramp calibration commands by visiting each CMS control node in the display
 * response, looking up a target for its color and asking the display response for an adjustment
 * toward that target. Each adjustment gets a label and is mapped to its target, and the
 * constructor fixes the run type as GamutSaturationRamps.
 */
using System;
using System.Collections.Generic;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class FullGamutSaturationAutoCal : BaseGamutAutoCal
    {
        public FullGamutSaturationAutoCal(GamutSaturationRampsDataSet dataSet, DisplayHardwareResponse displayResponse, IOptions options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, double satLevel)
            : base(Cal.CalIO.RunType.GamutSaturationRamps, dataSet, displayResponse, options, deltaE_Threshold, deltaE_Formula, satLevel)
        {
        }


        protected override Dictionary<IGamutSingleCommand, MeasureDataPoint> CreateCalCommands()
        {

            IxyYn wht = Options.GamutCoordinates.White;
            Dictionary<IGamutSingleCommand, MeasureDataPoint> list = new Dictionary<IGamutSingleCommand, MeasureDataPoint>();

            foreach (CMS_ControlNode node in DisplayResponse.CMS.AllNodes)
            {
                IGamutSingleCommand adj = null;

                //Get the target for this node's color
                MeasureDataPoint target = GetGamutTarget(node.Color);

                // Nodes whose color has no target get no adjustment.
                if (target != null)
                {
                    adj = DisplayResponse.GetGamutAdjustment(target, this.RunType, node, target.Target_x, target.Target_y, target.Target_Yn, Options, DeltaE_Threshold, DeltaE_Formula, Log);
                }

                // A null adjustment leaves the node out of the result.
                if (adj != null)
                {
                    // SatLevel is a fraction, so 0.75 is shown as "75%" and 0.125 as "12.5%".
                    adj.SetPointDescription(String.Format(Localizer.LOC("AUTOCAL_GAMUT_POINT_SAT_DESC"), Options.GamutLevel.ToString() + "%", (SatLevel * 100).ToString("0.#") + "%"));
                    // Add throws if the same command object is returned twice.
                    list.Add(adj, target);
                }
            }

            return list;
        }


    }
}
