/*
 * Declares avatar operations on WPF BitmapSource images: selecting, loading by photo id, scaling
 * (aspect ratio kept by default), cropping, saving with quality defaulting to 90, and removal.
 */
using System.Windows.Media.Imaging;

namespace Armour.Interfaces
{
    public interface IImageService
    {
        BitmapSource SelectAvatarImage(int size);

        BitmapSource GetAvatarImage(string photoId);

        BitmapSource ScaleImage(BitmapSource originalImage, int width, int height, bool conserveAspectRatio = true);

        BitmapSource CropImage(BitmapSource originalImage);

        void SaveImage(BitmapSource image, string targetFilePath, int quality = 90);

        void RemoveAvatarImage(string photoID);
    }
}
