/*
 * Maps each ChildWindowTypes kind to the WPF control class that draws it, and creates an instance
 * on request. GetVisualType holds the whole mapping in one switch, and GetVisual passes its result
 * to Activator.CreateInstance, so each mapped class needs a public parameterless constructor. For
 * example, GAMMA resolves to LineChart, and GetVisual returns a new LineChart typed as Control.
 */
using CalMAN_Workflow;
using System;
using System.Windows.Controls;
using System.Windows;

namespace CalUI
{
    public static class WorkflowVisualsFactory
    {
        /// <summary>
        /// A kind with no mapping gives a null type, and Activator.CreateInstance then throws
        /// ArgumentNullException rather than returning null; to test a kind first, use
        /// GetVisualType.
        /// </summary>
        static public Control GetVisual(ChildWindowTypes windowType)
        {
            return (Control)Activator.CreateInstance(GetVisualType(windowType));
        }
        /// <summary>
        /// Returns the class without creating it, so a caller can compare types or test for null
        /// before paying for construction.
        /// </summary>
        static public Type GetVisualType(ChildWindowTypes windowType)
        {
            switch (windowType)
            {
                // Kinds not listed (the workflow's EDITOR, SETTINGS, CUSTOMERDATABASE) fall through
                // to the null return, so they produce no control.
                case ChildWindowTypes.ACTIONBUTTON:
                    return typeof(ActionButtonVisuals);
                case ChildWindowTypes.SLIDER:
                    return typeof(SuperSlider);
                case ChildWindowTypes.GRAPHIC:
                    return typeof(ImageWindowVisuals);
                case ChildWindowTypes.DATAFIELD:
                    return typeof(DataFieldVisuals);
                case ChildWindowTypes.LABEL:
                    return typeof(LabelWindowVisuals);
                // The line charts (grayscale, JND, luminance, gamma, brightness, dE, CCT, gamut
                // luminance) and the legend share LineChart. The kinds are not told apart here.
                case ChildWindowTypes.GRAYSCALE:
                case ChildWindowTypes.JND:
                case ChildWindowTypes.LUMINANCE:
                case ChildWindowTypes.GAMMA:
                case ChildWindowTypes.BRIGHTNESS:
                case ChildWindowTypes.DELTAE:
                case ChildWindowTypes.CHART_LEGEND:
                case ChildWindowTypes.CCT:
                case ChildWindowTypes.GAMUT_LUMINANCE:
                    return typeof(LineChart);
                // Spectrum and the 2D and 3D CIE gamut plots each get their own chart class
                // instead of LineChart.
                case ChildWindowTypes.SPECTRUM:
                    return typeof(SpectrumChart);
                case ChildWindowTypes.GAMUT_CIE:
                    return typeof(CIE_Chart);
                case ChildWindowTypes.GAMUT_CIE_3D:
                    return typeof(CIE_3D_Chart);
                // The pattern, grid and pass/fail kinds each map one-to-one to their own control.
                case ChildWindowTypes.PATTERN_WINDOW:
                    return typeof(PatternWindowControl);
                case ChildWindowTypes.DATAGRID:
                    return typeof(DatagridControl);
                case ChildWindowTypes.DISPLAY_DATAGRID:
                    return typeof(DisplayDatagridControl);
                case ChildWindowTypes.PASS_FAIL_LOGIC:
                    return typeof(PassFailWindowVisuals);
                // Preferences, logging, licensing and hardware settings map to controls just as
                // the charts do, so GetVisual builds them the same way.
                case ChildWindowTypes.PREFERENCES:
                    return typeof(Prefrences);
                case ChildWindowTypes.LOGGING:
                    return typeof(Logging);
                case ChildWindowTypes.LICENSING:
                    return typeof(LicenseSettings);
                case ChildWindowTypes.HARDWARE_SETTINGS:
                    return typeof(HardwareSettingsControl);
                // Each of these editor and tool kinds maps to its own class, and none of them
                // shares a type.
                case ChildWindowTypes.DISPLAY_MATCHING_TOOL:
                    return typeof(DisplayMatchingEditor);
                case ChildWindowTypes.GAMUT_EDITOR:
                    return typeof(GamutTargetEditor);
                case ChildWindowTypes.METER_PROFILER:
                    return typeof(MeterProfiler);
                case ChildWindowTypes.DISC_IR_EDITOR:
                    return typeof(Disc_IR_Editor);
                case ChildWindowTypes.ICC_CREATOR:
                    return typeof(ICC_Creator);
                // The text, comparator, uniformity, ANSI and the two check kinds likewise have one
                // class each.
                case ChildWindowTypes.TEXTAREA:
                    return typeof(TextWindowControl);
                case ChildWindowTypes.COLOR_COMPARATOR:
                    return typeof(ColorComparatorControl);
                case ChildWindowTypes.UNIFORMITY:
                    return typeof(UniformityChartControl);
                case ChildWindowTypes.ANSI:
                    return typeof(ANSIChartControl);
                case ChildWindowTypes.dE_CrossCheck:
                    return typeof(DeltaE_CrossCheckVisuals);
                case ChildWindowTypes.ECIDS_Check:
                    return typeof(ECIDS_CheckVisuals);
            }
            // Reached for any kind the switch does not name; GetVisual turns this null into an
            // exception.
            return null;
        }
    }
}
