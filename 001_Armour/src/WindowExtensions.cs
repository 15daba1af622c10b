using System.Windows;

namespace Armour
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Restores a minimised window to the state it had before, normal or maximised. Windows
        /// that are hidden or not minimised are left as they are.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void RestoreEx(this Window window)
        {
            if (window.IsVisible && window.WindowState == WindowState.Minimized)
            {
                SystemCommands.RestoreWindow(window);
            }
        }

        /// <summary>
        /// Minimises a shown window. Hidden windows are left hidden.
        /// </summary>
        /// <param name="window">The window.</param>
        public static void MinimiseEx(this Window window)
        {
            if (window.IsVisible && window.WindowState != WindowState.Minimized)
            {
                window.WindowState = WindowState.Minimized;
            }
        }
    }
}
