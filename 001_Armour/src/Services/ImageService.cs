/*
 * Handles avatar pictures: picking one from disk, fitting it to a square, loading stored ones and
 * deleting them. SelectAvatarImage runs the dialog, then ScaleImage, then CropImage, so a picked
 * picture comes back as a centred square of the requested side. Stored avatars live in the
 * settings service's AvatarFolderPath as {photoId}.dat. SaveImage writes any bitmap as JPEG to a
 * given path.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Armour.Interfaces;

namespace Armour.Services
{
    public class ImageService : IImageService
    {
        private readonly ISettingsService settingsService;

        public ImageService(ISettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        public BitmapSource SelectAvatarImage(int size)
        {
            var openFileDlg = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Select image",
                Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.tiff;*.tif",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                CheckPathExists = true,
                CheckFileExists = true,
                Multiselect = false
            };

            // A cancelled dialog returns null instead of an image.
            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var image = new BitmapImage(new Uri(openFileDlg.FileName));
                var scaledImage = ScaleImage(image, size, size, conserveAspectRatio: true);
                return CropImage(scaledImage);
            }

            return null;
        }

        public BitmapSource GetAvatarImage(string photoId)
        {
            // A null, empty or whitespace id, or a missing file, yields null rather than an
            // exception.
            if (string.IsNullOrWhiteSpace(photoId))
            {
                return null;
            }
            
            var photoPath = Path.Combine(settingsService.AvatarFolderPath, $"{photoId}.dat");
            if (!File.Exists(photoPath))            
            {
                return null;
            }
            
            BitmapSource image = null;
            using (var file = File.OpenRead(photoPath))
            {
                // BitmapDecoder.Create picks the decoder from the file's contents, so the .dat
                // extension does not matter. The WriteableBitmap copies the first frame's pixels,
                // so the image stays usable after the using block closes the file.
                image = new WriteableBitmap(BitmapDecoder.Create(file, BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0]);
            }
            return image;
        }

        public BitmapSource ScaleImage(BitmapSource originalImage, int width, int height, bool conserveAspectRatio = true)
        {
            if (originalImage == null)
            {
                return null;
            }

            // Example: fitting 400x200 into 100x100 gives scaleX 0.25 and scaleY 0.5; with the
            // aspect ratio kept, both become 0.5, giving a 200x100 image.
            var scaleX = (double)width / originalImage.PixelWidth;
            var scaleY = (double)height / originalImage.PixelHeight;
            
            if (conserveAspectRatio)
            {
                // Uses the larger factor so the image covers width by height; CropImage then cuts
                // the longer side to the square.
                scaleY = scaleX = Math.Max(scaleX, scaleY);
            }

            return new TransformedBitmap(originalImage, new System.Windows.Media.ScaleTransform(scaleX, scaleY));
        }
        
        public BitmapSource CropImage(BitmapSource originalImage)
        {
            if (originalImage == null)
            {
                return null;
            }

            // The square side is the shorter dimension, and the longer one is trimmed evenly on
            // both sides. A 200x100 image gives size 100 and offsetH 50, and integer division
            // drops any odd leftover pixel.
            var size = Math.Min(originalImage.PixelWidth, originalImage.PixelHeight);
            var offsetH = 0;
            var offsetV = 0;
            
            if (originalImage.PixelWidth > size)
            {
                offsetH = (originalImage.PixelWidth - size) / 2;
            }
            else if (originalImage.PixelHeight > size)
            {
                offsetV = (originalImage.PixelHeight - size) / 2;
            }

            return new CroppedBitmap(originalImage, new System.Windows.Int32Rect(offsetH, offsetV, size, size));
        }

        public void SaveImage(BitmapSource image, string targetFilePath, int quality = 90)
        {
            // QualityLevel runs from 1 to 100; FileMode.Create overwrites an existing file at the
            // target path.
            var encoder = new JpegBitmapEncoder { QualityLevel = quality };
            encoder.Frames.Add(BitmapFrame.Create(image));

            using (var fileStream = new FileStream(targetFilePath, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        }

        public void RemoveAvatarImage(string photoId)
        {
            var photoPath = System.IO.Path.Combine(settingsService.AvatarFolderPath, $"{photoId}.dat");
            if (!File.Exists(photoPath))
            {
                return;
            }
            File.Delete(photoPath);
        }
    }
}
