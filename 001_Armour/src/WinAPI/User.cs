using System;
using System.Runtime.InteropServices;

namespace Armour.WinAPI
{
    static class User
    {
        /// <summary>
        /// Returns a message ID in the range 0xC000-0xFFFF that is the same for every process
        /// registering the same name, or zero on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Queues the message and returns at once. HWND_BROADCAST (0xFFFF) posts it to every
        /// top-level window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Reads a window value such as the style (GWL_STYLE); zero may also mean failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Replaces a window value such as the style (GWL_STYLE) and returns the previous one.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
