namespace Armour.Shared
{
    internal static class Data
    {
        public const string VersionForDisplay = "5.12.0";
        public const string VersionID = "5_12_0";
        public const string VersionIDForDisplay = "5.12.0";
        public const string Copyright = "Copyright © 2017-2024 "+Company;
        public const string AppName = "Armour Desktop";
        public const string AppNameNoSpace = "ArmourDesktop";
        public const string AppResID = "Armour";
        public const string Company = "Armour Communications";
    }
}
