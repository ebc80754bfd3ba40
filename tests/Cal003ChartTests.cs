using CalMAN_Workflow;
using System.Linq;
using Xunit;
using Cal.CalIO;

namespace CalTests
{
    public class Cal003ChartTests
    {
        [Fact]
        public void BlackBodyLocusPassesThroughKnownTemperatures()
        {
            double x, y;
            StaticBlackBody.Planckian_xy(6500, out x, out y);
            Assert.InRange(x, 0.3130, 0.3140);
            Assert.InRange(y, 0.3232, 0.3242);
            StaticBlackBody.Planckian_xy(2000, out x, out y);
            Assert.InRange(x, 0.5264, 0.5274);
            Assert.InRange(y, 0.4128, 0.4138);

            // u'v' of the first point (1667 K) follows from its xy.
            StaticBlackBody.Planckian_xy(1667, out x, out y);
            double d = -2 * x + 12 * y + 3;
            Assert.Equal(4 * x / d, StaticBlackBody.BlackBodyData_uv[0].X, 4);
            Assert.Equal(9 * y / d, StaticBlackBody.BlackBodyData_uv[0].Y, 4);
        }

        [Fact]
        public void GammaChartOfAGamma22DisplayPlotsGamma22()
        {
            var app = new WindowlessAppContext();
            app.StartNewWorkFlow();
            var history = app.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory;
            ((CalContext)history.calContext).WithGrayscale();

            var window = (GammaWindow)ChildWindowFactory.ItemTypesEnumToChildWindow(ChildWindowTypes.GAMMA, history, app);
            SeriesBindingInfo series = window.CurrentChartVM.MeasuredBindings.Single();
            double min, max;

            Assert.Equal("UnitStimulusPercent", series.IndependentPath);
            Assert.True(series.GetMinMax_(out min, out max, true));
            Assert.Equal(2.2, min, 2);
            Assert.Equal(2.2, max, 2);
        }

        [Fact]
        public void NewPanelsWithoutSavedDataAreBuilt()
        {
            var app = new WindowlessAppContext();
            app.StartNewWorkFlow();
            var history = app.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory;

            var ansi = ChildWindowFactory.ItemTypesEnumToChildWindow(ChildWindowTypes.ANSI, history, app);
            var field = (DataFieldWindow)ChildWindowFactory.ItemTypesEnumToChildWindow(ChildWindowTypes.DATAFIELD, history, app);

            Assert.Equal(CalMAN_Workflow.ChartSubType.NOSUBTYPE, ansi.SubTypeProps.SelectedSubType);
            Assert.True(field.TabStopProp.IsTabStop);
        }

        [Fact]
        public void BrightnessMeasuredSeriesPlotsMeasuredLuminance()
        {
            var app = new WindowlessAppContext();
            app.StartNewWorkFlow();
            var history = app.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory;
            ((CalContext)history.calContext).WithGrayscale();

            var window = (BrightnessWindow)ChildWindowFactory.ItemTypesEnumToChildWindow(ChildWindowTypes.BRIGHTNESS, history, app);

            Assert.Equal("Target_Yn", window.CurrentChartVM.TargetBindings.Single().DependentPath);
            Assert.Equal("Yn", window.CurrentChartVM.MeasuredBindings.Single().DependentPath);
        }

        [Fact]
        public void CIE3DMeasuredAndTargetShareThePlaneForRGBSubTypes()
        {
            var app = new WindowlessAppContext();
            app.StartNewWorkFlow();
            var history = app.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory;
            var window = (CIE_3D_ChartWindow)ChildWindowFactory.ItemTypesEnumToChildWindow(ChildWindowTypes.GAMUT_CIE_3D, history, app);

            foreach (var subType in new[] { CalMAN_Workflow.ChartSubType.RGB_Linear, CalMAN_Workflow.ChartSubType.RGB_Stimulus, CalMAN_Workflow.ChartSubType.AB })
            {
                window.SubTypeProps.SelectedSubType = subType;
                SeriesBindingInfo target = window.CurrentChartVM.TargetBindings.Single();
                SeriesBindingInfo measured = window.CurrentChartVM.MeasuredBindings.Single();
                Assert.Equal(target.IndependentPath, "Target_" + measured.IndependentPath);
                Assert.Equal(target.DependentPath, "Target_" + measured.DependentPath);
            }
        }
    }
}