/*
 * Reads the device's manufacturer, model and Windows release ID from the machine registry, and
 * falls back to default names when they are absent. It also passes strings through a per-user
 * subkey: a string is stored under a random integer name and can be read once, then deleted.
 * Booleans are read from the app's per-user settings key, and any failure returns the caller's
 * default.
 */
using System;
using Microsoft.Win32;

namespace Armour
{
    public static class RegistryHelper
    {
        const string strDefaultDeviceManufacturer = "GenericOEM";
        const string strDefaultDeviceModel = "UnknownDevice";

        public static (string manufacturer, string model) FindDeviceInfo()
        {
            string manufacturer = null;
            string model = null;

            RegistryKey key = 
                Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SystemInformation", false);

            if (key is RegistryKey)
            {
                // The GetValue default applies only when the value is missing; a non-string value
                // makes "as string" yield null, and the return line then replaces it.
                manufacturer = key.GetValue("SystemManufacturer", strDefaultDeviceManufacturer)
                    as string;
                model = key.GetValue("SystemProductName", strDefaultDeviceModel)
                    as string;

                key.Close();
            }

            // This covers both a missing key and non-string values, so neither element of the
            // tuple is ever null.
            return (manufacturer ?? strDefaultDeviceManufacturer, model ?? strDefaultDeviceModel);
        }

        public static string FindWindowsReleaseID()
        {
            string windowsReleaseId = null;

            RegistryKey key = 
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);

            if (key is RegistryKey)
            {
                windowsReleaseId = key.GetValue("ReleaseId",null) as string;

                key.Close();
            }

            // This is null when the key or the value is missing, or when the value is not a
            // string.
            return windowsReleaseId;
        }

        public static int PutStringToRegistryExchange(string inputData)
        {
            RegistryKey key = null;
            int res = -1;
            // CreateSubKey opens the exchange key, or creates it if needed; any exception leaves
            // key null, so the method returns -1.
            try { key = Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath + @"\Go", true); } catch { }
            if (key is RegistryKey)
            {
                // Random.Next returns a non-negative int, so the -1 failure value never matches a
                // real id; a value already stored under the same number is overwritten.
                res = new Random().Next();
                key.SetValue(res.ToString(), inputData);

                key.Close();
            }

            return res;
        }

        public static string GetStringFromRegistryExchange(int id)
        {
            RegistryKey key = null;
            string res = null;
            try { key = Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath + @"\Go", true); } catch { }
            if (key is RegistryKey)
            {
                res = key.GetValue(id.ToString(), null) as string;

                // Deleting only after a successful read makes retrieval one-shot, so a second call
                // with the same id returns null.
                if (res != null)
                {
                    key.DeleteValue(id.ToString(), false);
                }

                key.Close();
            }
            return res;
        }

        public static bool GetBoolFromRegistrySettings(string name, bool defaultValue)
        {
            RegistryKey key = null;
            bool res = defaultValue;
            try { key = Registry.CurrentUser.CreateSubKey(Meta.AppRegistryPath ?? "", true); }
            catch { key = null; }

            try
            {
                if (key is RegistryKey)
                {
                    // Convert.ToBoolean turns a stored integer into true when it is nonzero and
                    // accepts "True" or "False" strings; other text throws and falls back to
                    // defaultValue.
                    res = Convert.ToBoolean(key.GetValue(name, defaultValue));
                }
            }
            catch
            {
                res = defaultValue;
            }
            finally
            {
                key?.Close();
            }
            return res;
        }
    }
}
