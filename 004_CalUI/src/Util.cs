using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.XPath;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Helpers shared by the windows: brand settings (Config\BrandInfo.ccfx, loaded by the splash
    /// screen), dialog results, bindings and image conversions.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The brand file; set by the splash screen before any brand key or image is read.
        /// </summary>
        public static XPathNavigator navBrandInfo;

        /// <summary>
        /// The context manager of the running application, set once the main view model exists.
        /// </summary>
        public static ContextManager contextmanager;

        /// <summary>
        /// A brand setting: the attribute of that name on the brand file's Config element (like
        /// TextOnSplash); empty when absent.
        /// </summary>
        public static string GetBrandKey(string key)
        {
            return (string)navBrandInfo.Evaluate("string(//Config/@" + key + ")");
        }

        /// <summary>
        /// The full path of a brand image: the attribute of that name on the brand file's Images
        /// element, relative to the working folder; empty when absent.
        /// </summary>
        public static string GetBrandImage(string imageName)
        {
            string path = (string)navBrandInfo.Evaluate("string(//Images/@" + imageName + ")");
            return path.Length == 0 ? path : Path.GetFullPath(path);
        }

        /// <summary>
        /// Lets the dispatcher handle everything queued down to background priority, so pending
        /// drawing shows while the caller keeps the thread busy.
        /// </summary>
        public static void DoAllDrawEvents(Dispatcher dispatcher)
        {
            dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// WPF's dialog result in Windows Forms terms: true is OK, false and none are Cancel.
        /// </summary>
        public static System.Windows.Forms.DialogResult Convert_WPF_ShowDiaglog(bool? result)
        {
            return result == true ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// The WPF binding for a chart series: the series' data path on its source.
        /// </summary>
        public static System.Windows.Data.Binding GetBinding(SeriesBindingInfo bind)
        {
            return new System.Windows.Data.Binding(bind.DataBinding.Path.Path) { Source = bind.DataBinding.Source };
        }

        public static BitmapSource BitmapSource(System.Drawing.Bitmap image)
        {
            IntPtr hBitmap = image.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        public static System.Drawing.Bitmap GetNativeImage(BitmapSource source)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                return new System.Drawing.Bitmap(new System.Drawing.Bitmap(stream));
            }
        }

        /// <summary>
        /// Loads an image file; false (and nulls) when the file is not an image that can be read.
        /// </summary>
        public static bool TryLoadImageFromPath(string path, out string fileName, out System.Drawing.Image image)
        {
            fileName = null;
            image = null;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    image = new System.Drawing.Bitmap(System.Drawing.Image.FromStream(stream));
                fileName = Path.GetFileName(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
