using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Armour
{
    /// <summary>
    /// A container for image helper methods.
    /// </summary>
    public static class ImageHelper
    {
        #region Public methods

        /// <summary>
        /// Scales an image down so that neither side exceeds the given size, keeping the aspect ratio.
        /// </summary>
        /// <param name="image">The image to scale.</param>
        /// <param name="maximumSize">The maximum width and height in pixels.</param>
        /// <returns>The scaled image, or the image itself when it already fits.</returns>
        public static BitmapSource Resize(BitmapSource image, int maximumSize)
        {
            double scale = Math.Min((double)maximumSize / image.PixelWidth, (double)maximumSize / image.PixelHeight);
            if (scale >= 1)
                return image;

            return new TransformedBitmap(image, new ScaleTransform(scale, scale));
        }

        /// <summary>
        /// Saves an image as a JPEG file, overwriting an existing file.
        /// </summary>
        /// <param name="image">The image to save.</param>
        /// <param name="targetPath">The path of the file to write.</param>
        /// <param name="quality">The JPEG quality, 1 to 100.</param>
        public static void EncodeJPEG(BitmapSource image, string targetPath, int quality)
        {
            var encoder = new JpegBitmapEncoder { QualityLevel = quality };
            encoder.Frames.Add(BitmapFrame.Create(image));

            using (var stream = new FileStream(targetPath, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        #endregion
    }
}
