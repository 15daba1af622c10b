/*
 * Maps a SystemSounds value to a Windows sound alias name and plays it through PlaySound without
 * waiting for it to finish.
 */
using System;
namespace Armour
{
    public static class SoundHelper
    {
        public enum SystemSounds { Notification, Mail, Message, Calendar, Call }

        public static void Notify(SystemSounds notificationType)
        {
            string soundName = null;
            switch (notificationType)
            {
                case SystemSounds.Notification: soundName = "SystemNotification"; break;
                case SystemSounds.Mail: soundName = "Notification.Mail"; break;
                case SystemSounds.Message: soundName = "Notification.SMS"; break;
                case SystemSounds.Calendar: soundName = "Notification.Reminder"; break;
                case SystemSounds.Call: soundName = "Notification.Looping.Call"; break;
            }

            // An enum value outside the five cases, such as a cast integer, leaves soundName null,
            // so nothing plays.
            if (soundName != null)
            {
                // SND_ALIAS treats the name as a system event alias rather than a file path, and
                // SND_ASYNC returns at once.
                WinAPI.WinMM.PlaySound(soundName, UIntPtr.Zero, (uint)(WinAPI.SoundFlags.SND_ALIAS | WinAPI.SoundFlags.SND_ASYNC));
            }
        }
    }
}
