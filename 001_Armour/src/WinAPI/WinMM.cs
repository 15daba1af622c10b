/*
 * Imports PlaySound from winmm together with the bit flags that control playback. PlaySound takes
 * the flags as a uint, so SoundFlags values need a cast.
 */
using System;
using System.Runtime.InteropServices;

namespace Armour.WinAPI
{
    [Flags]
    public enum SoundFlags : uint
    {
        SND_SYNC = 0x0000,
        SND_ASYNC = 0x0001,
        SND_NODEFAULT = 0x0002,
        SND_MEMORY = 0x0004,
        SND_LOOP = 0x0008,
        SND_NOSTOP = 0x0010,
        SND_PURGE = 0x0040,
        SND_APPLICATION = 0x0080,
        SND_NOWAIT = 0x00002000,
        SND_ALIAS = 0x00010000,
        /// <summary>
        /// Contains the SND_ALIAS bit, and SND_RESOURCE likewise contains the SND_MEMORY bit, so
        /// HasFlag checks for SND_ALIAS or SND_MEMORY also match these values.
        /// </summary>
        SND_ALIAS_ID = 0x00110000,
        SND_FILENAME = 0x00020000,
        SND_RESOURCE = 0x00040004
    }

    static class WinMM
    {
        [DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool PlaySound(string pszSound, UIntPtr hmod, uint fdwSound);
    }
}
