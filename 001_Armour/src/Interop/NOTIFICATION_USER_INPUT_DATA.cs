/*
 * Holds a key and value pair laid out sequentially for native interop, with each string marshalled
 * as a pointer to a null-terminated UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;

namespace Armour.Interop
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NOTIFICATION_USER_INPUT_DATA
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }
}
