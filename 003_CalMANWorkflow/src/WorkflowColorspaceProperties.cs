/*
 * Fixed lists of option properties that a layout, data-history tab or report source may set, built
 * once when the class is first used. The gamut/gamma list is the layout list with gamut, white
 * point and gamma properties added. The two data-history lists are empty. The report-source list
 * written at its declaration is replaced in the static constructor by all option properties.
 */
using Cal.CalIO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace CalMAN_Workflow
{
    public static class WorkflowColorspaceProperties
    {
        /// <summary>
        /// Holds the grayscale, gamut, saturation and cube levels, ColorChecker set choices,
        /// history point settings and uniformity grid options.
        /// </summary>
        public static readonly ReadOnlyCollection<PropertyInfo> LayoutSettableColorspaceOptions = new ReadOnlyCollection<PropertyInfo>(new[] {//Colorspace options
                    BaseOptions.SelectedGrayscaleLevelsProp, BaseOptions.GamutLevelProp, BaseOptions.GamutBitProp, BaseOptions.SelectedGamutRampLevelsProp, BaseOptions.SaturationLevelsProp, BaseOptions.SelectedCubeDescriptionProp, BaseOptions.SelectedCubeControllerProp,
                    BaseOptions.UseConstantSautrationLuminanceProp, 
                    BaseOptions.CC_AvailableCustomSetsProp, BaseOptions.CC_CustomSetProp, BaseOptions.CC_IncludeBlackProp, BaseOptions.CC_IncludeClassicProp, BaseOptions.CC_IncludeCustomProp, BaseOptions.CC_IncludeFullSatProp, BaseOptions.CC_IncludeSGProp,
                    BaseOptions.HistoryPointCountProp, BaseOptions.HistoryPointLabelProp, BaseOptions.UniformityRunTypeProp, BaseOptions.UniformityRowsProp, BaseOptions.UniformityColumnsProp
        });

        /// <summary>
        /// Built by copying the layout list and appending ten gamut and gamma properties, so it
        /// always starts with the same entries in the same order.
        /// </summary>
        public static readonly ReadOnlyCollection<PropertyInfo> LayoutSettableColorspaceOptionsWithGamutGamma = new ReadOnlyCollection<PropertyInfo>(LayoutSettableColorspaceOptions.ToList().Concat(new[] { BaseOptions.GamutCoordinatesProp,
            BaseOptions.GamutWhitePointProp, BaseOptions.GamutWhitePoint_CCTProp, BaseOptions.GamutWhitePoint_xProp, BaseOptions.GamutWhitePoint_yProp, BaseOptions.GamutPrimariesProp,
            BaseOptions.GammaFormulaProp, BaseOptions.GammaControllerProp, BaseOptions.CustomGammaProp, BaseOptions.GammaProp}).ToList());

        /// <summary>
        /// Empty arrays give read-only collections with no entries, so anything iterating these
        /// lists does nothing.
        /// </summary>
        public static readonly ReadOnlyCollection<PropertyInfo> DataHistoryTabColorspaceOptions = new ReadOnlyCollection<PropertyInfo>(new PropertyInfo[0]);

        public static readonly ReadOnlyCollection<PropertyInfo> DataHistoryTabIsolateLevelsOptions = new ReadOnlyCollection<PropertyInfo>(new PropertyInfo[0]);

        public static readonly ReadOnlyCollection<PropertyInfo> ReportSourceColorspaceOptions = new ReadOnlyCollection<PropertyInfo>(new[] {//Colorspace options
            BaseOptions.SelectedGrayscaleLevelsProp, BaseOptions.GamutLevelProp, BaseOptions.GamutBitProp, BaseOptions.SelectedGamutRampLevelsProp, BaseOptions.SaturationLevelsProp, BaseOptions.SelectedCubeDescriptionProp, BaseOptions.SelectedCubeControllerProp,
            BaseOptions.UseConstantSautrationLuminanceProp,
            BaseOptions.HistoryPointCountProp, BaseOptions.HistoryPointLabelProp, BaseOptions.UniformityRunTypeProp, BaseOptions.UniformityRowsProp, BaseOptions.UniformityColumnsProp,
            BaseOptions.CC_AvailableCustomSetsProp, BaseOptions.CC_CustomSetProp, BaseOptions.CC_IncludeBlackProp, BaseOptions.CC_IncludeClassicProp, BaseOptions.CC_IncludeCustomProp, BaseOptions.CC_IncludeFullSatProp, BaseOptions.CC_IncludeSGProp});

        /// <summary>
        /// Limited to the level and cube-selection properties, a subset of the layout list.
        /// </summary>
        public static readonly ReadOnlyCollection<PropertyInfo> IsolateLevelsOptions = new ReadOnlyCollection<PropertyInfo>(new[] 
        {
            BaseOptions.SelectedGrayscaleLevelsProp, BaseOptions.GamutLevelProp, BaseOptions.GamutBitProp, BaseOptions.SelectedGamutRampLevelsProp, BaseOptions.SaturationLevelsProp, 
            BaseOptions.SelectedCubeDescriptionProp, BaseOptions.SelectedCubeControllerProp
        });

        /// <summary>
        /// Static field initializers run before this body, so the list assigned at the declaration
        /// of ReportSourceColorspaceOptions is built and then overwritten here with every property
        /// in BaseOptions.OptionsProperties.
        /// </summary>
        static WorkflowColorspaceProperties()
        {
           ReportSourceColorspaceOptions = new ReadOnlyCollection<PropertyInfo>(BaseOptions.OptionsProperties);
        }
    }
}
