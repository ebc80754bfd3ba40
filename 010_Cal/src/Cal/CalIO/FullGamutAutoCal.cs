using System.Collections.Generic;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    ///   <para>Autocal that sends a point to the gamut command until it completes, then will send the next point until all points have been completed</para>
    /// </summary>
    public class FullGamutAutoCal : BaseGamutAutoCal
    {
        /// <summary>
        /// Create a FullGamutAutocal.
        /// </summary>
        /// <param name="dataSet">The gamut data set holding the targets.</param>
        /// <param name="displayResponse">The measured data for the white and black points (all that's available at this point).</param>
        /// <param name="options">Calibration options.</param>
        /// <param name="deltaE_Threshold">Acceptable dE for measurement points.</param>
        /// <param name="deltaE_Formula">Formula to use for dE calculations.</param>
        public FullGamutAutoCal(GamutDataSet dataSet, DisplayHardwareResponse displayResponse,
            IOptions options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula)
            : base(RunType.Gamut, dataSet, displayResponse, options, deltaE_Threshold, deltaE_Formula, 100)
        {

        }

        /// <summary>
        /// Create command used by the Full Gamut Auto cal.
        /// </summary>
        protected override Dictionary<IGamutSingleCommand, MeasureDataPoint> CreateCalCommands()
        {
            Dictionary<IGamutSingleCommand, MeasureDataPoint> returnCommands = new Dictionary<IGamutSingleCommand, MeasureDataPoint>();
            GetAllCommands(returnCommands);

            CMS_Description cmsDescription = DisplayResponse.Display.CMS.CMS_Info;
            // With a matrix-based RGB CMS the node list is walked a second time. The dictionary is
            // keyed by command object, so the second pass adds new commands instead of colliding,
            // provided GetGamutAdjustment returns new instances.
            if (cmsDescription.RGB_CMS != null && cmsDescription.RGB_CMS.IsMatrix)
            {
                GetAllCommands(returnCommands);
            }

            return returnCommands;
        }

        private void GetAllCommands(Dictionary<IGamutSingleCommand, MeasureDataPoint> returnCommands)
        {
            foreach (CMS_ControlNode currentNode in this.DisplayResponse.CMS.AllNodes)
            {
                IGamutSingleCommand commandAdded = null;
                MeasureDataPoint targetMeasure = GetGamutTarget(currentNode.Color);
                if (targetMeasure != null)
                {
                    commandAdded = this.DisplayResponse.GetGamutAdjustment(targetMeasure,
                        this.RunType, currentNode, targetMeasure.Target_x, targetMeasure.Target_y, targetMeasure.Target_Yn, 
                        Options, DeltaE_Threshold, DeltaE_Formula, Log);


                    if (commandAdded != null)
                    {
                        commandAdded.SetPointDescription(string.Format(Localizer.LOC("AUTOCAL_GAMUT_POINT_LUM_DESC"), Options.GamutLevel));
                    }
                }
                // Nodes with no gamut target or no adjustment are dropped, so the result can hold
                // fewer entries than there are nodes, or none.
                if (commandAdded != null)
                {
                    returnCommands.Add(commandAdded, targetMeasure);
                }

            }
        }

        /// <summary>
        /// Completed once all points are done and the gamut has been finalized.
        /// </summary>
        public override bool Completed
        {
            get { return base.Completed && Finalized; }
        }

        /// <summary>
        /// Return a command for execution.
        /// If the base has been completed, return finalize command to load in gamut as usable.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            // A pending reset is sent once before any gamut step, and the flag is cleared so it is
            // not sent again.
            if(this.needsReset)
            {
                this.needsReset = false;
                return new Reset_CMS_Command();
            }

            // Only the head of ActiveCommands is sent; an empty array is sent when none remain but
            // the base has not yet reported completion.
            if (!base.Completed)
            {
                if(ActiveCommands.Count>0)
                {
                    return new SetFullGamut(new IGamutSingleCommand[] { this.ActiveCommands.Peek() });
                }
                return new SetFullGamut(new IGamutSingleCommand[] { });
            }
            // For an RGB CMS the finalize-matrix command is returned each call and Finalized is
            // not set here, so Completed depends on that command setting it.
            if (DisplayResponse.CMS.CMS_Type == CMS_ControlTypes.RGB)
            {
                return new SetFullGamutFinalizeMatrix(this);
            }
            Finalized = true;
            return new SetFullGamut(new IGamutSingleCommand[] { });
        }
    }
}
