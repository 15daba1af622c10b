/*
 * Imports two kernel32 functions, SetThreadExecutionState, which takes a combination of
 * EXECUTION_STATE flags, and RegisterApplicationRestart. Because SetLastError is set, callers can
 * read the Win32 error through Marshal.GetLastWin32Error after either call.
 */
using System;
using System.Runtime.InteropServices;

namespace Armour.WinAPI
{
    static class Kernel
    {
        [Flags]
        public enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int RegisterApplicationRestart([MarshalAs(UnmanagedType.LPWStr)] string commandLineArgs, int flags);
    }
}
