/*
 * Looks up strings by key in the assembly's Armour.Properties.Resources table for the current UI
 * culture, and an unknown key yields null.
 */
using System.Resources;

namespace Armour.Helpers
{
    public static class LocalisationHelper
    {
        private static ResourceManager resourceManager;
        public static string GetLocalisedValue(string key) => resourceManager.GetString(key);

        static LocalisationHelper()
        {
            resourceManager = new ResourceManager("Armour.Properties.Resources", typeof(LocalisationHelper).Assembly);
        }
    }
}
