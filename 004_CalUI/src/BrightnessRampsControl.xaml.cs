/*
 * Renders colour-ramp test patterns as bitmaps and shows them in a WPF image, redrawing after the
 * control is resized. The constructor draws a 1920x1080 pattern synchronously. Each size change
 * restarts a 500 ms timer; when it fires, the work moves to the dispatcher, the current size is
 * captured and pattern generation is queued on the thread pool. Generation fills a BGRA byte
 * buffer pixel by pixel, passing each colour through the context's 3D LUT when it is not unity,
 * and copies the buffer into a 32bpp ARGB Bitmap. The finished image comes back through a
 * synchronous Dispatcher.Invoke and is applied only if its draw id is newer than the last one
 * applied, with both counters guarded by lock(this).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for BrightnessRampsControl.xaml
    /// </summary>
    public partial class BrightnessRampsControl : UserControl
    {
        /// <summary>
        /// Supplies CurrentIOContext.DisplayResponse.Pattern3DLUT, which every pattern generator
        /// reads once per pixel, from both the UI thread and thread-pool threads.
        /// </summary>
        private CalAppContext appContext;
        /// <summary>
        /// Id of the most recent draw request, incremented under lock(this) on the UI thread; each
        /// request keeps its own copy as thisDraw.
        /// </summary>
        private ulong lastDraw;
        /// <summary>
        /// Id of the last image actually applied. Comparing against it drops stale results: if
        /// requests 1 and 2 are queued and 2 finishes first, lastUpdate becomes 2 and the late
        /// result of 1 is discarded.
        /// </summary>
        private ulong lastUpdate;

        /// <summary>
        /// Starts disabled and is started only by size changes. System.Timers raises Elapsed on a
        /// thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer resizeTimer = new System.Timers.Timer(500) { Enabled = false };

        /// <summary>
        /// appContext must be assigned before the initial pattern is built, because pattern
        /// generation reads its 3D LUT.
        /// </summary>
        public BrightnessRampsControl(CalAppContext appContext)
        {
            this.appContext = appContext;

            InitializeComponent();

            // initialize the pattern
            int defaultWidth = 1920;
            int defaultHeight = 1080;
            // Built synchronously on the UI thread at a fixed size. This uses the cube-slice
            // pattern, while later redraws after a resize use the gamut-edge pattern.
            Bitmap nativeImage = GetPatternCubeSlices(defaultWidth, defaultHeight);
            myImage.Source = Util.BitmapSource(nativeImage);

            // resize events slow the controls down a lot, so wait a bit
            // until the user is actually done resizing:
            resizeTimer.Elapsed += resizeTimer_Elapsed;
        }

        /// <summary>
        /// Stopping first makes the timer fire once per burst of resizes, even though a
        /// System.Timers timer repeats by default. Invoke moves the draw to the UI thread, because
        /// DrawBackgroundAsync reads ActualWidth and ActualHeight.
        /// </summary>
        private void resizeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            resizeTimer.Stop();

            Dispatcher.Invoke(new Action(DrawBackgroundAsync));
        }
        /// <summary>
        /// Stop followed by Start resets the 500 ms countdown, so a redraw happens only once no
        /// size change has arrived for half a second.
        /// </summary>
        private void controlTop_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // when resizing, the application gets a LOT of resize events, pausing
            // it down significantly, so this time out makes it wait a while before
            // responding the the resizes.

            resizeTimer.Stop();

            resizeTimer.Start();
        }
        /// <summary>
        /// Must run on the UI thread. It takes a new draw id, flushes pending dispatcher work,
        /// captures the control's pixel size, and hands the heavy work to the thread pool.
        /// </summary>
        private void DrawBackgroundAsync()
        {
            // unique id for this draw. Used later to see if this is the last requested update
            ulong thisDraw;

            // The lock pairs with the one in UpdateImage, so incrementing and comparing the ids
            // never interleave.
            lock (this)
            {
                lastDraw++;
                thisDraw = lastDraw;
            }

            // this forces the UI to wait until all 'dispatcher' drawing events are finished.
            Util.DoAllDrawEvents(myImage.Dispatcher);

            // Math.Round rounds half to even, so an ActualWidth of 800.6 gives 801 and 800.5 gives
            // 800.
            int width = (int)System.Math.Round(this.ActualWidth);
            int height = (int)System.Math.Round(this.ActualHeight);

            // have to precalculate everything, since we won't be able to touch the UI after this
            ThreadPool.QueueUserWorkItem((a) => DoDrawWork(thisDraw, width, height));
        }
        /// <summary>
        /// Runs on a thread-pool thread and touches no WPF element; width and height arrive as
        /// captured values. A width or height below 1 makes the generator return null, which is
        /// passed on as is.
        /// </summary>
        private void DoDrawWork(ulong thisDraw, int width, int height)
        {
            // do the actual draw here..

            Bitmap nativeImage = GetPatternGamutEdge(width, height);

            // The draw id travels with the image so UpdateImage can tell whether a newer request
            // has already been applied.
            UpdateImage(thisDraw, width, height, nativeImage);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the worker thread blocks until the image has been
        /// applied or discarded on the UI thread.
        /// </summary>
        private void UpdateImage(ulong thisDraw, int width, int height, Bitmap nativeImage)
        {
            // note: invoke SYNCHRONOUSLY updates the control, otherwise it spins all the time.
            this.Dispatcher.Invoke(new Action(() => {
                                                             lock (this)
                                                             {
                                                                 // once again, only update if this is the last draw request
                                                                 if (thisDraw > lastUpdate)
                                                                 {
                                                                     // Recorded before the image is assigned, so any
                                                                     // older result that arrives later fails the
                                                                     // comparison above.
                                                                     lastUpdate = thisDraw;

                                                                     // set size of control
                                                                     myImage.Height = height;
                                                                     // The image element is sized to the exact bitmap
                                                                     // pixel size it was rendered for.
                                                                     myImage.Width = width;

                                                                     myImage.Source = Util.BitmapSource(nativeImage);
                                                                     // Flushes the queued drawing work before the lock is
                                                                     // released.
                                                                     Util.DoAllDrawEvents(myImage.Dispatcher);
                                                                 }
                                                             }
                                                         }));
        }

        /// <summary>
        /// Per-channel behaviour inside one slice. On1/On2 give the row luminance, Off1/Off2 give
        /// 0, Increasing ramps from minLum up to the row luminance across the slice, and Decreasing
        /// does the reverse. The generators assign only On1, Off1, Increasing and Decreasing.
        /// </summary>
        private enum RampState {On1, Decreasing, Off1, Off2, Increasing, On2}

        /// <summary>
        /// Splits the width into 4 equal slices, each moving one channel between off and the row
        /// luminance. Luminance runs from 48 at the top row down toward 0 at the bottom.
        /// </summary>
        private Bitmap GetPatternCubeSlices(int width, int height)
        {
            // For 32 bits per pixel this is exactly 4*width bytes; for 1920 that is 7680, giving
            // an 8,294,400-byte buffer at 1080 rows.
            int byteStride = ((width * 32 + 7) / 8);
            var result = new byte[byteStride * height];

            if (width < 1 || height < 1)
            {
                return null;
            }

            int divisions = 4;
            byte maxLum = 48;
            byte minLum = 0;
            var spaceBetweenDividers = ((double)width) / divisions;

            for (int row = 0; row < height; row++)
            {
                var rowPercent = ((double) row) / height;
                // The top row gets maxLum. At height 1080, row 540 gives round(0.5*48) = 24, and
                // row 1079 gives round(0.044) = 0.
                byte currentLum = (byte)System.Math.Round((1 - rowPercent) * (maxLum - minLum) + minLum);
                byte luminanceRange = (byte)(currentLum - minLum);
                for (int col = 0; col < width; col++)
                {
                    // Because col < width, the slice index stays in 0..divisions-1; with 4
                    // divisions and width 1920, each slice is 480 px wide.
                    var currSlice = (int)System.Math.Floor(col / spaceBetweenDividers);

                    // Fractional position within the slice, in [0,1). Column 600 at width 1920 is
                    // in slice 1 at (600-480)/480 = 0.25.
                    var segmentPercent = (col - (currSlice*spaceBetweenDividers))/spaceBetweenDividers;

                    var redState = RampState.On1;
                    var greenState = RampState.On1;
                    var blueState = RampState.On1;

                    switch (currSlice)
                    {
                        case 0: redState = RampState.On1;
                            greenState = RampState.Increasing;
                            blueState = RampState.Off1;
                            break;
                        case 1: redState = RampState.Decreasing;
                            greenState = RampState.On1;
                            blueState = RampState.Off1;
                            break;
                        case 2: redState = RampState.Off1;
                            greenState = RampState.On1;
                            blueState = RampState.Increasing;
                            break;
                        case 3: redState = RampState.Off1;
                            greenState = RampState.Decreasing;
                            blueState = RampState.On1;
                            break;
                        case 4: redState = RampState.Increasing;
                            greenState = RampState.Off1;
                            blueState = RampState.On1;
                            break;
                        case 5: redState = RampState.On1;
                            greenState = RampState.Off1;
                            blueState = RampState.Decreasing;
                            break;
                        case 6: redState = RampState.On1;
                            greenState = RampState.On1;
                            blueState = RampState.Increasing;
                            break;
                        case 7: redState = RampState.Increasing;
                            greenState = RampState.On1;
                            blueState = RampState.On1;
                            break;
                        case 8: redState = RampState.On1;
                            greenState = RampState.Increasing;
                            blueState = RampState.On1;
                            break;
                    }

                    // In the top row of that example, slice 1 gives red Decreasing =
                    // round(48*0.75) = 36 and green On1 = 48.
                    byte red = GetColorValue(redState, segmentPercent, minLum, luminanceRange, currentLum);
                    byte green = GetColorValue(greenState, segmentPercent, minLum, luminanceRange, currentLum);
                    byte blue = GetColorValue(blueState, segmentPercent, minLum, luminanceRange, currentLum);

                    // Blue is replaced by a value set by the slice index alone: 16, 24, 32 and 40
                    // for slices 0 to 3, the same on every row.
                    blue = (byte)(currSlice * 8 + 16);

                    // When the LUT is not unity, the 8-bit triple is remapped in place before it
                    // is stored.
                    if (!appContext.CurrentIOContext.DisplayResponse.Pattern3DLUT.IsUnity)
                    {
                        appContext.CurrentIOContext.DisplayResponse.Pattern3DLUT.Interpolate_RGB_8Bit(ref red, ref green, ref blue, false);
                    }

                    // write raw bytes
                    WriteRawBytes(result, byteStride, col, row, red, green, blue, 255);
                }
            }

            // Format32bppArgb stores bytes in memory as B,G,R,A, which is the order WriteRawBytes
            // uses, and its rows are 4*width bytes, so the whole buffer can be copied in one
            // block.
            var format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            var nativeImage = new Bitmap(width, height, format);

            var locked = nativeImage.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            // Copies the entire buffer starting at Scan0. This relies on the locked stride
            // matching byteStride, which holds for 32 bits per pixel.
            Marshal.Copy(result, 0, locked.Scan0, result.Length);
            nativeImage.UnlockBits(locked);
            return nativeImage;
        }

        /// <summary>
        /// Draws the full 0-255 luminance range in 9 slices. Slices 0 to 5 step around the hue edge
        /// (red, yellow, green, cyan, blue, magenta, back to red), and slices 6 to 8 ramp yellow,
        /// cyan and magenta up to white.
        /// </summary>
        private Bitmap GetPatternGamutEdge(int width, int height)
        {
            int byteStride = ((width * 32 + 7) / 8);
            var result = new byte[byteStride * height];

            if (width < 1 || height < 1)
            {
                return null;
            }

            // At width 900 each slice is 100 px. Column 250 in the top row is slice 2 at 0.5,
            // giving red 0, green 255, and blue round(127.5) = 128.
            int divisions = 9;
            byte maxLum = 255;
            byte minLum = 0;
            var spaceBetweenDividers = ((double)width) / divisions;

            for (int row = 0; row < height; row++)
            {
                var rowPercent = ((double) row) / height;
                // Same vertical falloff as the cube slices, but from 255. At height 1080, row 540
                // gives round(127.5) = 128 under half-to-even rounding.
                byte currentLum = (byte)System.Math.Round((1 - rowPercent) * (maxLum - minLum) + minLum);
                byte luminanceRange = (byte)(currentLum - minLum);
                for (int col = 0; col < width; col++)
                {
                    var currSlice = (int)System.Math.Floor(col / spaceBetweenDividers);

                    var segmentPercent = (col - (currSlice*spaceBetweenDividers))/spaceBetweenDividers;

                    var redState = RampState.On1;
                    var greenState = RampState.On1;
                    var blueState = RampState.On1;

                    switch (currSlice)
                    {
                        case 0: redState = RampState.On1;
                            greenState = RampState.Increasing;
                            blueState = RampState.Off1;
                            break;
                        case 1: redState = RampState.Decreasing;
                            greenState = RampState.On1;
                            blueState = RampState.Off1;
                            break;
                        case 2: redState = RampState.Off1;
                            greenState = RampState.On1;
                            blueState = RampState.Increasing;
                            break;
                        case 3: redState = RampState.Off1;
                            greenState = RampState.Decreasing;
                            blueState = RampState.On1;
                            break;
                        case 4: redState = RampState.Increasing;
                            greenState = RampState.Off1;
                            blueState = RampState.On1;
                            break;
                        case 5: redState = RampState.On1;
                            greenState = RampState.Off1;
                            blueState = RampState.Decreasing;
                            break;
                        case 6: redState = RampState.On1;
                            greenState = RampState.On1;
                            blueState = RampState.Increasing;
                            break;
                        case 7: redState = RampState.Increasing;
                            greenState = RampState.On1;
                            blueState = RampState.On1;
                            break;
                        case 8: redState = RampState.On1;
                            greenState = RampState.Increasing;
                            blueState = RampState.On1;
                            break;
                    }

                    byte red = GetColorValue(redState, segmentPercent, minLum, luminanceRange, currentLum);
                    byte green = GetColorValue(greenState, segmentPercent, minLum, luminanceRange, currentLum);
                    byte blue = GetColorValue(blueState, segmentPercent, minLum, luminanceRange, currentLum);

                    if (!appContext.CurrentIOContext.DisplayResponse.Pattern3DLUT.IsUnity)
                    {
                        appContext.CurrentIOContext.DisplayResponse.Pattern3DLUT.Interpolate_RGB_8Bit(ref red, ref green, ref blue, false);
                    }

                    // write raw bytes
                    WriteRawBytes(result, byteStride, col, row, red, green, blue, 255);
                }
            }

            var format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            var nativeImage = new Bitmap(width, height, format);

            var locked = nativeImage.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            Marshal.Copy(result, 0, locked.Scan0, result.Length);
            nativeImage.UnlockBits(locked);
            return nativeImage;
        }

        /// <summary>
        /// Produces a grey ramp that falls from 32 at the left edge to 0 at the right, identical in
        /// every row, with a black pixel wherever the grey level steps. At width 1920, the level
        /// changes roughly every 60 columns.
        /// </summary>
        private Bitmap GetLRGSRamp(int width, int height)
        {
            int byteStride = ((width*32 + 7)/8);
            var result = new byte[byteStride * height];

            if (width < 1 || height < 1)
            {
                return null;
            }

            byte maxLum = 32;
            byte minLum = 0;
            // Held as an int starting at -1 so the very first pixel always counts as a change. It
            // is not reset per row, so column 0 of each row, at 32, differs from the previous
            // row's last value, 0, and is drawn black.
            var prevColor = -1;

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    var colPercent = ((double)col) / width;
                    byte currentLum = (byte)System.Math.Round((1 - colPercent) * (maxLum - minLum) + minLum);
                    byte luminanceRange = (byte)(currentLum - minLum);

                    var redState = RampState.On1;
                    var greenState = RampState.On1;
                    var blueState = RampState.On1;

                    byte red = GetColorValue(redState, colPercent, minLum, luminanceRange, currentLum);
                    byte green = GetColorValue(greenState, colPercent, minLum, luminanceRange, currentLum);
                    byte blue = GetColorValue(blueState, colPercent, minLum, luminanceRange, currentLum);

                    // where the color changes from the previous one, draw black.
                    if (red != prevColor)
                    {
                        // The unblacked level is stored before the channels are zeroed, so only
                        // the first pixel of each step turns black.
                        prevColor = red;
                        red = 0;
                        green = 0;
                        blue = 0;
                    }

                    if (!appContext.CurrentIOContext.DisplayResponse.Pattern3DLUT.IsUnity)
                    {
                        appContext.CurrentIOContext.DisplayResponse.Pattern3DLUT.Interpolate_RGB_8Bit(ref red, ref green, ref blue, false);
                    }

                    // write raw bytes
                    WriteRawBytes(result, byteStride, col, row, red, green, blue, 255);
                }
            }

            var format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            var nativeImage = new Bitmap(width, height, format);

            var locked = nativeImage.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            Marshal.Copy(result, 0, locked.Scan0, result.Length);
            nativeImage.UnlockBits(locked);
            return nativeImage;
        }

        /// <summary>
        /// Writes one pixel into a WriteableBitmap as B,G,R with a zero fourth byte. The stride of
        /// 4 covers the single-pixel row.
        /// </summary>
        private static void DrawPixel(WriteableBitmap image, byte r, byte g, byte b, int col, int row)
        {
            byte[] pixelData = new byte[] {b, g, r, 0};
            var rect = new System.Windows.Int32Rect(col, row, 1, 1);

            image.WritePixels(rect, pixelData, 4, 0);
        }

        /// <summary>
        /// Each pixel takes 4 bytes at stride*y + 4*x. With stride 7680, pixel (2,1) starts at 7688
        /// and takes bytes 7688 to 7691 for B,G,R,A. The byte array's own bounds check is the only
        /// range check.
        /// </summary>
        private static void WriteRawBytes(byte[] currentData, int stride, int x, int y, byte r, byte g, byte b, byte a)
        {
            currentData[stride * y + 4 * x + 0] = b;
            currentData[stride * y + 4 * x + 1] = g;
            currentData[stride * y + 4 * x + 2] = r;
            currentData[stride * y + 4 * x + 3] = a;
        }

        /// <summary>
        /// Callers pass lumRange = currentLum - minLum, so a ramp ends exactly at the row luminance
        /// and the byte cast cannot overflow. With lumRange 48 at 0.25, Increasing gives 12 and
        /// Decreasing gives 36.
        /// </summary>
        private byte GetColorValue(RampState state, double segmentPercent, byte minLum, byte lumRange, byte currentLum)
        {
            switch (state)
            {
                case RampState.On1:
                case RampState.On2:
                    return currentLum;
                case RampState.Off1:
                case RampState.Off2:
                    return 0;
                case RampState.Increasing:
                    return (byte)System.Math.Round(lumRange * segmentPercent + minLum);
                case RampState.Decreasing:
                    return (byte)System.Math.Round(lumRange * (1 - segmentPercent) + minLum);
                default:
                    // Only reached for a value outside the declared RampState members.
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
