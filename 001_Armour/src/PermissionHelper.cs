using Microsoft.Win32;

namespace Armour
{
    /// <summary>
    /// Reads the microphone and camera access the Windows privacy settings grant to desktop apps.
    /// </summary>
    public static class PermissionHelper
    {
        #region Config

        // Privacy settings store, one subkey per capability; desktop apps are under "NonPackaged"
        private const string strConsentStore = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\";

        #endregion

        #region Public methods

        /// <summary>
        /// Checks whether desktop apps may use the microphone.
        /// </summary>
        /// <returns>A boolean value.</returns>
        public static bool HasAudio()
        {
            return IsAllowed("microphone");
        }

        /// <summary>
        /// Checks whether desktop apps may use the camera.
        /// </summary>
        /// <returns>A boolean value.</returns>
        public static bool HasCamera()
        {
            return IsAllowed("webcam");
        }

        #endregion

        #region Private methods

        // Access is denied when the device setting, the user setting or the user's setting for
        // desktop apps says "Deny"; Windows without these settings does not restrict access.
        private static bool IsAllowed(string capability)
        {
            return !IsDenied(Registry.LocalMachine, strConsentStore + capability)
                && !IsDenied(Registry.CurrentUser, strConsentStore + capability)
                && !IsDenied(Registry.CurrentUser, strConsentStore + capability + @"\NonPackaged");
        }

        private static bool IsDenied(RegistryKey root, string path)
        {
            using (RegistryKey key = root.OpenSubKey(path, false))
            {
                return key?.GetValue("Value") as string == "Deny";
            }
        }

        #endregion
    }
}
