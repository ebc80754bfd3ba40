/*
 * Applies a spline-driven grayscale adjustment to the display's active LUT. GetChange is given the
 * current intensities at the source's current level and reports which luminance channel is being
 * adjusted. The loop then interpolates all four splines at each LUT point's bit level and writes
 * only that channel's values. When the display caches spline writes, only the point at the current
 * level is touched. Otherwise every LUT point is re-derived from the splines in one pass. Each
 * write is skipped unless it moves the value by more than a third of that point's step size.
 * DoStandardUpdates runs once after the loop.
 */
using System;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    internal class SetGrayscaleFromSpline_IOCommand : IDisplayIOCommand
    {

        /// <summary>
        /// Is spline source
        /// </summary>
        private ILutSplineSource SplineSource;


        public bool IsLongRunning { get { return false; } }

        public SetGrayscaleFromSpline_IOCommand(ILutSplineSource splineSource)
        {
            SplineSource = splineSource;
        }

        public void Execute(CalDisplay myDisplay)
        {
            int level = SplineSource.CurrentCommand.Level;

            // update spline application
            double startRedInt = myDisplay.GetRed(level);
            double startGreenInt = myDisplay.GetGreen(level);
            double startBlueInt = myDisplay.GetBlue(level);
            double startGammaInt = myDisplay.GetGamma(level);

            double redInt = startRedInt;
            double greenInt = startGreenInt;
            double blueInt = startBlueInt;
            double gammaInt = startGammaInt;

            GrayscaleLUTPoint intensityLutpoint = myDisplay.ActiveGrayscaleLUT.LUT[level];

            // GetChange sets this, and the single value picks one switch branch that is used for
            // every LUT point below.
            LuminanceTypes luminanceChannel;



            // update internal LUT from spline
            SplineSource.GetChange(ref redInt, ref greenInt, ref blueInt,ref gammaInt,out luminanceChannel);

            AppLogger.LogMessage( LoggingCategory.DEBUG, string.Format("{0} Adjusting {1}, red {2}, green {3}, blue {4}, gamma {5} ",GetType(),luminanceChannel,redInt.ToString("0.00"),greenInt.ToString("0.00"),blueInt.ToString("0.00"),gammaInt.ToString("0.00")));


            foreach (var lutPoint in myDisplay.ActiveGrayscaleLUT.LUT.Values)
            {
                // With CacheSplineWrites set, only the point whose BitLevel equals the current
                // level is written. With it clear, the whole LUT is rewritten from the splines, so
                // one adjustment re-applies the curve at every level.
                if (lutPoint.BitLevel == level || !myDisplay.CacheSplineWrites)
                {
                    // All four splines are interpolated at each point whatever the channel; the
                    // switch decides which of these results get written.
                    int bitLevel = lutPoint.BitLevel;

                    // get the intensities
                    double newRed = SplineSource.RedSpline.Interpolate(bitLevel);
                    double newGreen = SplineSource.GreenSpline.Interpolate(bitLevel);
                    double newBlue = SplineSource.BlueSpline.Interpolate(bitLevel);
                    double newGamma = SplineSource.LumaSpline.Interpolate(bitLevel);

                   
                    // This is the write threshold. For example, a StepSize of 0.3 gives 0.1, so
                    // moving Red from 50.00 to 50.08 logs "Change too small" while moving it to
                    // 50.15 writes.
                    var stepsize = lutPoint.RGB_Info.StepSize / 3;
                        
                  
                   switch (luminanceChannel)
                    {
                        case LuminanceTypes.Red:
                            // only adjust red value
                            if( Math.Abs(lutPoint.Red - newRed) > stepsize)
                                myDisplay.SetRed(bitLevel, newRed);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small, No data written");
                            break;
                        case LuminanceTypes.Green:
                            // only adjust green value
                            if( Math.Abs(lutPoint.Green - newGreen) > stepsize)
                                myDisplay.SetGreen(bitLevel, newGreen);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small, No data written");
                            break;
                        case LuminanceTypes.Blue:
                            // only adjust blue value
                            if( Math.Abs(lutPoint.Blue - newBlue) > stepsize)
                                myDisplay.SetBlue(bitLevel, newBlue);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small, No data written");
                            break;
                        case LuminanceTypes.White:
                            // only adjust Gamma
                            if( Math.Abs(lutPoint.Luma - newGamma) > stepsize)
                                myDisplay.SetGamma(bitLevel, newGamma);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small, No data written");
                            break;
                        // Mono writes the luma spline value into red, green and blue alike and
                        // then into gamma, but it decides on the luma difference alone.
                        case LuminanceTypes.Mono:
                            // This is the default is No RGV AND no luma
                            if (Math.Abs(lutPoint.Luma - newGamma) > stepsize)
                            {
                                myDisplay.SetRGB(bitLevel, newGamma, newGamma, newGamma,
                                    luminanceChannel == LuminanceTypes.White, false);
                                myDisplay.SetGamma(bitLevel, newGamma);
                            }
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small, No data written");
                            break;
                        // All writes the whole triple if any one colour is past the threshold, so
                        // colours with tiny differences are rewritten along with the one that
                        // moved.
                        case LuminanceTypes.All:
                            // adjust  all
                            if( Math.Abs(lutPoint.Red - newRed) > stepsize || Math.Abs(lutPoint.Green- newGreen)  > stepsize ||  Math.Abs(lutPoint.Blue- newBlue)  > stepsize)
                                myDisplay.SetRGB(bitLevel, newRed, newGreen, newBlue, luminanceChannel == LuminanceTypes.White, false);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small, No data written");
                            break;
                        // RGB_G tests the colour triple and luma separately, so either group can
                        // be written while the other is skipped.
                        case LuminanceTypes.RGB_G:
                            if (Math.Abs(lutPoint.Red - newRed) > stepsize || Math.Abs(lutPoint.Green - newGreen) > stepsize || Math.Abs(lutPoint.Blue - newBlue) > stepsize)
                                myDisplay.SetRGB(bitLevel, newRed, newGreen, newBlue, luminanceChannel == LuminanceTypes.White, false);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small for RGB, No data written");

                            if (Math.Abs(lutPoint.Luma - newGamma) > stepsize)
                                myDisplay.SetGamma(bitLevel, newGamma);
                            else
                                AppLogger.LogMessage(LoggingCategory.DEBUG, "Change too small for Luma, No data written");
                            break;

                        // A channel with no case here writes nothing for any point; only a debug
                        // message is logged.
                        default:
                            AppLogger.LogMessage(LoggingCategory.DEBUG, $"Adjusting {luminanceChannel} not found. No data written");
                            break;

                    }
                    
                }

            }

            // Runs once after every point has been visited, even when every write was skipped.
            myDisplay.DoStandardUpdates();



        }// execute

    }// class
}
