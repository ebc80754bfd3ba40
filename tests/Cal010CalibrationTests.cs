using System;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using CalWinCOM;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// The engine's calibration jobs on the stand-in engine: the virtual meter reads the virtual panel, whose
    /// native response is gamma 2.2, Rec.709 and D65; the stand-in display's grayscale LUT drives that panel.
    /// </summary>
    [Collection("VirtualPanel")]
    public class Cal010CalibrationTests
    {
        readonly Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);

        [Fact]
        public void GrayscaleCalibrationMovesTheLutUntilTheRampMeetsTheTargetGamma()
        {
            CalContext context = Cal010HardwareTests.VirtualContext(engine);
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            context.Options.Gamma = 2.4;
            Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadAll), context));
            MeasureDataPoint mid = context.Data.GrayScaleData.Measurements[5];
            Assert.True(mid.Y > mid.Target_Y * 1.1);

            var calibration = new GrayscaleFull_Standard_Cal(context.DisplayResponse, context.Data.GrayScaleData, context.Options, 1.0, DeltaEFormulas.de_ITP);
            Assert.True(Cal010HardwareTests.Run(calibration, context));
            Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadAll), context));

            Assert.True(calibration.CompletedSuccessfully);
            Assert.True(context.DisplayResponse.Display.GetRed(126) < 50);
            mid = context.Data.GrayScaleData.Measurements[5];
            Assert.Equal(mid.Target_Y, mid.Y, 0);
        }

        [Fact]
        public void GamutCalibrationMixesTheOtherChannelsIntoRedUntilItMeetsItsTarget()
        {
            CalContext context = Cal010HardwareTests.VirtualContext(engine);
            CalGamut target = CalGamut.GetD65();
            target.Red.x = 0.60;
            context.Options.GamutCoordinates = target;
            Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll), context));
            Assert.Equal(0.64, context.Data.GamutData.GetSingleMeasure(GamutColor.Red).x, 2);

            var calibration = new FullGamutAutoCal(context.Data.GamutData, context.DisplayResponse, context.Options, 1.0, DeltaEFormulas.dE2000);
            Assert.True(Cal010HardwareTests.Run(calibration, context));
            Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll), context));

            double red, green, blue;
            context.DisplayResponse.Display.GetGamutRGB(GamutColor.Red, out red, out green, out blue);
            Assert.True(green > 0 && blue > 0);
            MeasureDataPoint measured = context.Data.GamutData.GetSingleMeasure(GamutColor.Red);
            Assert.Equal(0.60, measured.x, 2);
            Assert.Equal(0.33, measured.y, 2);
        }

        /// <summary>
        /// A context whose target gamut puts red at x 0.60 (the panel's own red is at 0.64).
        /// </summary>
        CalContext RedTargetContext()
        {
            CalContext context = Cal010HardwareTests.VirtualContext(engine);
            CalGamut target = CalGamut.GetD65();
            target.Red.x = 0.60;
            context.Options.GamutCoordinates = target;
            return context;
        }

        /// <summary>
        /// Runs a cube calibration and reads the gamut through the LUT it leaves, then resets the display's 3D LUT.
        /// </summary>
        static void RunCubeAndReadGamut(DisplayCommand calibration, CalContext context)
        {
            try
            {
                Assert.True(Cal010HardwareTests.Run(calibration, context));
                Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll), context));
            }
            finally
            {
                context.Display.Reset_3D_Lut(true);
            }
            Assert.True(calibration.CompletedSuccessfully);
            MeasureDataPoint red = context.Data.GamutData.GetSingleMeasure(GamutColor.Red);
            Assert.Equal(0.60, red.x, 2);
            Assert.Equal(0.33, red.y, 2);
        }

        [Fact]
        public void CubeAutoCalibrationMovesThe3DLutUntilRedMeetsItsTarget()
        {
            CalContext context = RedTargetContext();
            var parameters = new CubeCalibrationParameters(context.DisplayResponse, context.Data.CubeData, context.Options, false) { CubeDE_Threshold = 1, GsDE_Threshold = 1, DLC_MaxPoints = 200 };

            RunCubeAndReadGamut(new HardwareLUT_CubeAutoCal(parameters), context);
            Assert.Equal(100, context.Data.GamutData.GetSingleMeasure(GamutColor.White).Y, 0);
        }

        [Fact]
        public void ProfiledCubeCalibrationBuildsItsLutFromTheReadGrid()
        {
            CalContext context = RedTargetContext();
            Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll), context));
            var parameters = new CubeCalibrationParameters(context.DisplayResponse, context.Data.CubeData, context.Options, true);

            RunCubeAndReadGamut(new RampsBasedLUT(parameters, System.IO.Path.GetTempFileName(), context.Data.GamutData), context);
        }

        [Fact]
        public void MatrixCubeCalibrationWritesA3DLutThatShowsTheTargetGamut()
        {
            CalContext context = RedTargetContext();
            context.Options.IsVideoLevels = false;
            var parameters = new CubeCalibrationParameters(context.DisplayResponse, context.Data.CubeData, context.Options, false);

            RunCubeAndReadGamut(new MatrixBasedLUT(parameters), context);
            Assert.Equal(100, context.Data.GamutData.GetSingleMeasure(GamutColor.White).Y, 0);
        }

        [Fact]
        public void PatternLutCorrectsTheLevelsOfThePatternsRead()
        {
            CalContext context = Cal010HardwareTests.VirtualContext(engine);
            context.Display.Pattern3DLUT.SetMatrix(new double[,] { { 0, 1, 0 }, { 1, 0, 0 }, { 0, 0, 1 } });
            try
            {
                Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll), context));
            }
            finally
            {
                context.Display.Pattern3DLUT.ResetMatrix();
            }

            MeasureDataPoint red = context.Data.GamutData.GetSingleMeasure(GamutColor.Red);
            Assert.Equal(0.30, red.x, 2);
            Assert.Equal(0.60, red.y, 2);
        }

        [Fact]
        public void FactoryCalibrationOnADisplayWithoutALuminanceControlEndsAsAFailure()
        {
            CalContext context = Cal010HardwareTests.VirtualContext(engine);
            var parameters = new CubeCalibrationParameters(context.DisplayResponse, context.Data.CubeData, context.Options, false);
            var targets = new FactoryTargets(0.64, 0.33, 0.30, 0.60, 0.15, 0.06, 0.01, 50, 100, "test");

            foreach (DisplayCommand command in new DisplayCommand[] { new FactoryCalCommand(parameters, "", targets), new FactoryCalCommandHPDCA_C6(parameters, "", targets) })
            {
                Assert.True(Cal010HardwareTests.Run(command, context));
                Assert.True(command.Completed);
                Assert.False(command.CompletedSuccessfully);
            }
        }

        [Fact]
        public void AmsCalibrationParametersStartTheGrayscaleThresholdAtTheCubeThreshold()
        {
            CalContext context = Cal010HardwareTests.VirtualContext(engine);
            var parameters = new AMSCalibrationParameters(context.DisplayResponse, null, context.Options, false);
            Assert.Equal(0.5, parameters.CubeDE_Threshold);
            Assert.Equal(0.5, parameters.GsDE_Threshold);
        }
    }
}
