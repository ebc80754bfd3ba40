/*
 * Centres windows on a given monitor while converting between device pixels and WPF
 * device-independent units, and forces the dispatcher to run pending work. The scale factor is
 * read once from the first window that has a presentation source, or set to 1.0 when the first
 * window has none, and that value is kept in a static field for every later call.
 */
using System;
using System.Windows.Threading;
using System.Security.Permissions;
using System.Windows;
using System.Timers;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ClientPlatform;
using System.Drawing;
using System.Xml.Serialization;
using hpdca.ux.UI.Controls;
using hpdca.ux.Extensions;

namespace WorkstationUI_WPF
{
    public class Utility
    {
        /// <summary>
        /// NaN means not yet computed; the first GetScalingFactor call replaces it and it is never
        /// recomputed.
        /// </summary>
        static double scalingFactor = Double.NaN;

        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        public static void DoAllDrawEvents(Dispatcher uiDispatcher)
        {
            // The callback queued at SystemIdle priority sets this frame's Continue to false, so
            // the nested frame pushed next ends once work of higher priority has been processed.
            DispatcherFrame exitFrame = new DispatcherFrame();
            object dispatcheroperationcallback(object f)
            {
                ((DispatcherFrame)f).Continue = false;

                return null;
            };
            uiDispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(dispatcheroperationcallback), exitFrame);
            Dispatcher.PushFrame(exitFrame);
        }

        public static void SetWindowToMonitor(IMonitor monitor, Window wizardWindow)
        {
            double scaleFactor = GetScalingFactor(wizardWindow);

            // Sizing to content first makes Width and Height reflect the content before they are
            // scaled to device pixels.
            wizardWindow.SizeToContent = SizeToContent.WidthAndHeight;
            double w = wizardWindow.Width * scaleFactor, h = wizardWindow.Height * scaleFactor;
            double xOffset = monitor.MonitorBounds.Width - w;
            double yOffset = monitor.MonitorBounds.Height - h;
            // Bounds are in device pixels, so the centred position is found in pixels and then
            // divided back into units; for example scale 1.5, a window of 800 by 600 units on
            // bounds Left 1920, Top 0, 2560 by 1440 gives Top 180 and Left about 1733.
            wizardWindow.Top = (monitor.MonitorBounds.Top + yOffset / 2) / scaleFactor;
            wizardWindow.Left = (monitor.MonitorBounds.Left + xOffset / 2) / scaleFactor;
        }

        /// <summary>
        /// Same centring as SetWindowToMonitor, but from a given size rather than the window's own
        /// size, and without changing SizeToContent.
        /// </summary>
        public static void PositionWindowToMonitor(IMonitor monitor, Window window, System.Windows.Size sz)
        {
            double scaleFactor = GetScalingFactor(window);

            double w = sz.Width * scaleFactor, h = sz.Height * scaleFactor;
            double xOffset = monitor.MonitorBounds.Width - w;
            double yOffset = monitor.MonitorBounds.Height - h;
            window.Top = (monitor.MonitorBounds.Top + yOffset / 2) / scaleFactor;
            window.Left = (monitor.MonitorBounds.Left + xOffset / 2) / scaleFactor;
        }

        static double GetScalingFactor(FrameworkElement elementForDPI)
        {
            if (Double.IsNaN(scalingFactor))
            {
                PresentationSource source = PresentationSource.FromVisual((Visual)elementForDPI);

                if (source == null)
                {
                    scalingFactor = 1.0;
                }
                else
                {
                    // M11 is the horizontal device scale, for example 1.5 at 144 DPI; it is also
                    // used for vertical values.
                    scalingFactor = source.CompositionTarget.TransformToDevice.M11;
                }
            }
            return scalingFactor;
        }
    }
}
