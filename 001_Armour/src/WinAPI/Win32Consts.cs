namespace Armour.WinAPI
{
    /// <summary>
    /// Win32 values that the window code compares against or passes on.
    /// </summary>
    static class Win32Consts
    {
        public const int WM_POWERBROADCAST = 0x0218;

        // wParam values of WM_POWERBROADCAST
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012;

        // GetWindowLong index of the window style, and the style bits of the title bar buttons
        public const int GWL_STYLE = -16;
        public const int WS_MAXIMIZEBOX = 0x00010000;
        public const int WS_MINIMIZEBOX = 0x00020000;
    }
}
