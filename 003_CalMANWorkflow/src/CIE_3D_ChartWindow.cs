/*
 * Sets up the 3D CIE gamut chart window. The constructor gives the base class the seven allowed
 * sub types, the seven run types and a fixed axis. It then adds an outline property and a camera
 * property, each restored from the saved window data, and drops the axis property and the
 * single-point check box. The chart title follows the selected sub type, and GetChartVMObj
 * supplies a CIE_3D_ChartVM for the camera property to work with.
 */
namespace CalMAN_Workflow
{
    using System.Windows.Forms;
    using Cal.CalIO;
    using CalAppPlatform;
    using System.Collections.Generic;
    using System.Linq;

    public partial class CIE_3D_ChartWindow : BaseChartWindow
    {
        #region constructor props
        public Gamut_3D_OutlineProperty OutlineProp { get; private set; }
        public Gamut_3D_CameraProperty CameraProp { get; private set; }
        #endregion
        public ChildWindowBaseVM ChildWindowContext { get; private set; }

        #region constructors
        public CIE_3D_ChartWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.GAMUT_CIE_3D, parent, restoreData,
            new AxisProperty(true, true, new FixedAxis()),
            new ChartSubType[] { ChartSubType.XY, ChartSubType.UV, ChartSubType.AB, ChartSubType.LUV, ChartSubType.XYZ, ChartSubType.RGB_Stimulus, ChartSubType.RGB_Linear },
            new RunType[] { RunType.GrayScale, RunType.GamutLuminanceRamps, RunType.GamutSaturationRamps, RunType.Gamut, RunType.Saturation, RunType.ColorChecker, RunType.History })
        {
            #region Dimensions
            OutlineProp = new Gamut_3D_OutlineProperty();
            OutlineProp.RestoreData(restoreData);
            _Properties.Add(OutlineProp);
            #endregion Dimensions

            #region Camera Position
            // The cast requires CurrentChartVM to already be a CIE_3D_ChartVM, the type
            // GetChartVMObj below returns; any other view model type would make this cast throw.
            CameraProp = new Gamut_3D_CameraProperty(this, (CIE_3D_ChartVM)CurrentChartVM);
            CameraProp.RestoreData(restoreData);
            _Properties.Add(CameraProp);
            #endregion Camera Position

            #region mark-pt
            // The base constructor still received an axis property; it is only taken out of
            // _Properties and the check-box list here, after base construction has finished.
            _Properties.Remove(this.AxisProp);
            CheckBoxProps.CheckBoxes.Remove(this.SinglePoint);
            #endregion

            // Sets the first title from whichever sub type is selected once construction is done.
            ChartTitle = GetTitleOnSubTypeChange(this.SubTypeProps.SelectedSubType);
            ChildWindowContext = childWindowContext;
        }
        #endregion constructors

        #region private_funcs
        /// <summary>
        /// Maps a sub type to a localized title: UV, XY and AB each get their own text, while LUV,
        /// XYZ, RGB_Stimulus, RGB_Linear and any other value return an empty string.
        /// </summary>
        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            if (newSubType == ChartSubType.UV)
            {
                return Localizer.LOC("CIE_UV");
            }
            else if (newSubType == ChartSubType.XY)
            {
                return Localizer.LOC("CIE_XY");
            }
            else if (newSubType == ChartSubType.AB)
            {
                return Localizer.LOC("CIE_AB");
            }
            return "";
        }
        #endregion private_funcs

        #region data_property

        /// <summary>
        /// restores state based on restoreData
        /// </summary>
        /// <param name="restoreData"></param>
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            // The base restore runs first and the local graph properties second.
            base.RestoreChildWindow2(restoreData);

            RestoreLocalData(restoreData);
            return;
        }

        /// <summary>
        /// Restores local data. i.e. Graph Properties
        /// </summary>
        /// <param name="restoreData">the set of data to restore from.</param>
        void RestoreLocalData(ChildWindowSaved restoreData)
        {
            InRestore = true;

            InRestore = false;
        }

        protected override BaseChartVM GetChartVMObj()
        {
            // Supplies the 3D chart view model; the camera property cast in the constructor
            // depends on this exact type.
            return new CIE_3D_ChartVM(this, childWindowContext);
        }

        protected override void SetScale()
        {
        }
        #endregion data_property

        protected override void DisposeManaged()
        {
            // AxisProp was removed from _Properties in the constructor, so it is disposed here by
            // name before the base cleanup runs.
            AxisProp.Dispose();
            base.DisposeManaged();
        }

    }
}
