using System;
using Microsoft.Win32;

namespace Armour
{
    /// <summary>
    /// Reads from HKLM and writes under the per-user app key; each call opens its own key and
    /// closes it itself.
    /// </summary>
    public static class RegistryHelper
    {
        const string strDefaultDeviceManufacturer = "GenericOEM";
        const string strDefaultDeviceModel = "UnknownDevice";

        public static (string manufacturer, string model) FindDeviceInfo()
        {
            string manufacturer = null;
            string model = null;

            RegistryKey remoteRegKey = 
                Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SystemInformation", false);

            if (remoteRegKey is RegistryKey)
            {
                manufacturer = remoteRegKey.GetValue("SystemManufacturer", strDefaultDeviceManufacturer)
                    as string;
                model = remoteRegKey.GetValue("SystemProductName", strDefaultDeviceModel)
                    as string;

                remoteRegKey.Close();
            }

            // A key that is missing or a value that is not a string both fall back to the generic
            // defaults, so neither part is ever null.
            return (manufacturer ?? strDefaultDeviceManufacturer, model ?? strDefaultDeviceModel);
        }

        public static string FindWindowsReleaseID()
        {
            string windowsReleaseId = null;

            RegistryKey remoteRegKey = 
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);

            if (remoteRegKey is RegistryKey)
            {
                windowsReleaseId = remoteRegKey.GetValue("ReleaseId",null) as string;

                remoteRegKey.Close();
            }

            // Returns null when the key or the ReleaseId value is absent, or when the value is not
            // a string.
            return windowsReleaseId;
        }

        /// <summary>
        /// Stores the text under a random non-negative value name and returns that name as the
        /// ticket; -1 means the key could not be opened. A collision overwrites earlier text.
        /// </summary>
        public static int PutStringToRegistryExchange(string inputData)
        {
            RegistryKey RemoteRegKey = null;
            int res = -1;
            try { RemoteRegKey = Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath + @"\Go", true); } catch { }
            if (RemoteRegKey is RegistryKey)
            {
                res = new Random().Next();
                RemoteRegKey.SetValue(res.ToString(), inputData);

                RemoteRegKey.Close();
            }

            return res;
        }

        /// <summary>
        /// One-shot read: the value is deleted once returned, so a second call with the same id
        /// gets null. Opening with CreateSubKey creates the key if it is missing.
        /// </summary>
        public static string GetStringFromRegistryExchange(int id)
        {
            RegistryKey RemoteRegKey = null;
            string res = null;
            try { RemoteRegKey = Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath + @"\Go", true); } catch { }
            if (RemoteRegKey is RegistryKey)
            {
                res = RemoteRegKey.GetValue(id.ToString(), null) as string;

                if (res != null)
                {
                    RemoteRegKey.DeleteValue(id.ToString(), false);
                }

                RemoteRegKey.Close();
            }
            return res;
        }

        public static bool GetBoolFromRegistrySettings(string name, bool defaultValue)
        {
            RegistryKey RemoteRegKey = null;
            bool res = defaultValue;
            try { RemoteRegKey = Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath ?? "", true); }
            catch { RemoteRegKey = null; }

            try
            {
                if (RemoteRegKey is RegistryKey)
                {
                    // Stored strings such as "True" or integers convert; anything unconvertible
                    // falls back to defaultValue below.
                    res = Convert.ToBoolean(RemoteRegKey.GetValue(name, defaultValue));
                }
            }
            catch
            {
                res = defaultValue;
            }
            finally
            {
                RemoteRegKey?.Close();
            }
            return res;
        }
    }
}
