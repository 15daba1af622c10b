using System.Runtime.InteropServices;

namespace Armour.WinAPI
{
    static class Shell
    {
        /// <summary>
        /// Returns an HRESULT, where zero means success. The ID groups the process's windows and
        /// toasts under one taskbar and notification identity.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
