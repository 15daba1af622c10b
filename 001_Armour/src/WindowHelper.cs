using System;
using System.Windows;
using System.Windows.Interop;

namespace Armour
{
    /// <summary>
    /// A container for common window helper methods.
    /// </summary>
    public static class WindowHelper
    {
        #region Public methods

        /// <summary>
        /// Checks whether an element is shown at least in part within the visible area of one of its
        /// ancestors, e.g. a message within the scrolled list.
        /// </summary>
        /// <param name="child">The element to check.</param>
        /// <param name="container">The ancestor whose visible area is checked.</param>
        /// <returns>A boolean value; false also when the element is not shown or not within the container.</returns>
        public static bool IsChildVisible(FrameworkElement child, FrameworkElement container)
        {
            if (child == null || container == null || !child.IsVisible || !container.IsVisible || !child.IsDescendantOf(container))
                return false;

            Rect bounds = child.TransformToAncestor(container).TransformBounds(new Rect(0, 0, child.ActualWidth, child.ActualHeight));
            Rect visibleArea = new Rect(0, 0, container.ActualWidth, container.ActualHeight);
            return visibleArea.IntersectsWith(bounds);
        }

        /// <summary>
        /// Removes the minimise and maximise buttons from a window's title bar. Call it once the
        /// window has its handle, e.g. from OnSourceInitialized.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void RemoveSizeButtons(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
                return;

            int style = WinAPI.User.GetWindowLong(handle, WinAPI.Win32Consts.GWL_STYLE);
            WinAPI.User.SetWindowLong(handle, WinAPI.Win32Consts.GWL_STYLE, style & ~(WinAPI.Win32Consts.WS_MINIMIZEBOX | WinAPI.Win32Consts.WS_MAXIMIZEBOX));
        }

        #endregion
    }
}
