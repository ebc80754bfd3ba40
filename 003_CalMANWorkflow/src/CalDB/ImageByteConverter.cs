using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Cal.CalDB
{
    /// <summary>
    /// Converts images to PNG bytes and back, for images saved in workflows and the database.
    /// </summary>
    public static class ImageByteConverter
    {
        /// <summary>
        /// The image as PNG bytes; an empty array for no image.
        /// </summary>
        public static byte[] GetBytes(Image image)
        {
            if (image == null)
            {
                return new byte[0];
            }
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The image the bytes hold; null for no bytes.
        /// </summary>
        public static Image GetImageEX(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream(imageData))
            {
                return new Bitmap(Image.FromStream(stream));
            }
        }
    }
}
