using CalMAN_Workflow;
using System;
using System.Windows.Controls;
using System.Windows;

namespace CalUI
{
    /// <summary>
    /// Maps each workflow element kind to the WPF control that displays it. Several kinds share one
    /// control, and some kinds have no control at all.
    /// </summary>
    public static class WorkflowVisualsFactory
    {
        /// <summary>
        /// Throws when GetVisualType returns null, because Activator.CreateInstance rejects a null
        /// type. Callers must check GetVisualType first for NONE, shape kinds and unlisted kinds.
        /// Every mapped type needs a public parameterless constructor.
        /// </summary>
        static public Control GetVisual(ChildWindowTypes windowType)
        {
            return (Control)Activator.CreateInstance(GetVisualType(windowType));
        }
        static public Type GetVisualType(ChildWindowTypes windowType)
        {
            switch (windowType)
            {
                // NONE and the shape kinds break out of the switch and fall through to the null
                // return, so they produce no control.
                case ChildWindowTypes.NONE:
                    break;
                case ChildWindowTypes.BUTTON:
                    return typeof(ActionButtonVisuals);
                case ChildWindowTypes.SLIDER:
                    return typeof(SuperSlider);
                case ChildWindowTypes.MEDIA_IMAGE:
                    return typeof(ImageWindowVisuals);
                case ChildWindowTypes.DATA_FIELD_OUTPUT:
                    return typeof(DataFieldVisuals);
                case ChildWindowTypes.TEXT_FILE:
                    return typeof(LabelWindowVisuals);
                // All line graph orientations, dotted variants, legend and user-defined graphs
                // share LineChart. The kinds are not told apart here.
                case ChildWindowTypes.STACKED_LINE_CHART:
                case ChildWindowTypes.LINE_GRAPH_VER:
                case ChildWindowTypes.LINE_GRAPH_HOR:
                case ChildWindowTypes.DOTTED_LINE_GRAPH_HOR:
                case ChildWindowTypes.DOTTED_LINE_GRAPH_VER:
                case ChildWindowTypes.DOTTED_LINE_GRAPH_RGB:
                case ChildWindowTypes.LEGEND_GRAPH:
                case ChildWindowTypes.USER_DEFINED_GRAPH:
                    return typeof(LineChart);
                case ChildWindowTypes.SPECTRUM_LINE_CHART:
                    return typeof(SpectrumChart);
                case ChildWindowTypes.CIE_CHART:
                    return typeof(CIE_Chart);
                case ChildWindowTypes.CIE_CHART_3D:
                    return typeof(CIE_3D_Chart);
                case ChildWindowTypes.SHAPE_CIRCLE:
                case ChildWindowTypes.SHAPE_RECTANGLE:
                case ChildWindowTypes.SHAPE_LINE_HORIZONTAL:
                    break;
                case ChildWindowTypes.PATTERN_WINDOW:
                    return typeof(PatternWindowControl);
                case ChildWindowTypes.DATAGRID:
                    return typeof(DatagridControl);
                case ChildWindowTypes.DISPLAY_DATAGRID:
                    return typeof(DisplayDatagridControl);
                case ChildWindowTypes.PASSFAIL_INDICATOR:
                    return typeof(PassFailWindowVisuals);
                case ChildWindowTypes.APPEARANCE_SETTINGS:
                    return typeof(Prefrences);
                case ChildWindowTypes.LOG_SETTINGS:
                    return typeof(Logging);
                case ChildWindowTypes.LICENSE_SEETING:
                    return typeof(LicenseSettings);
                case ChildWindowTypes.HARDWARE_SETTINGS:
                    return typeof(HardwareSettingsControl);
                case ChildWindowTypes.DISPLAY_MATCHING_EDITOR:
                    return typeof(DisplayMatchingEditor);
                case ChildWindowTypes.GAMUT_TARGET_EDITOR:
                    return typeof(GamutTargetEditor);
                case ChildWindowTypes.METER_PROFILER:
                    return typeof(MeterProfiler);
                case ChildWindowTypes.DISC_IR:
                    return typeof(Disc_IR_Editor);
                case ChildWindowTypes.ICC_PROFILE:
                    return typeof(ICC_Creator);
                case ChildWindowTypes.TEXT_BOX:
                    return typeof(TextWindowControl);
                case ChildWindowTypes.COLOR_COMPARATOR:
                    return typeof(ColorComparatorControl);
                case ChildWindowTypes.UNIFORMITY_CHART:
                    return typeof(UniformityChartControl);
                case ChildWindowTypes.ANSI_CHART:
                    return typeof(ANSIChartControl);
                case ChildWindowTypes.DELTAE_CROSSCHECK_MATRIX:
                    return typeof(DeltaE_CrossCheckVisuals);
                case ChildWindowTypes.ECIDS_CHECK:
                    return typeof(ECIDS_CheckVisuals);
            }
            // Also reached by any enum value not listed above. A new element kind gets no visual
            // until a case is added.
            return null;
        }
    }
}
