/*
 * Treats a visual as high-DPI when its horizontal scale is at least 1.5, i.e. 144 DPI.
 */
using System.Windows.Media;
namespace Armour
{
    public static class VisualExtensions
    {
        public static bool IsHighDPI(this Visual visual)
        {
            var dpi = VisualTreeHelper.GetDpi(visual);

            return (dpi.DpiScaleX >= 1.5);
        }  
    }
}
