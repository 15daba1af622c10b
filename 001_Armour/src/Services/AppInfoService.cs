using System;
using System.Reflection;
using Armour.Interfaces;

namespace Armour.Services
{
    public class AppInfoService : IAppInfoService
    {
        /// <summary>
        /// Reads the version of the assembly this code runs in, not of the entry assembly.
        /// </summary>
        public Version Version => Assembly.GetExecutingAssembly().GetName().Version;
        public string Copyright => "Copyright © 2017-2024 Example Software Ltd";
        public string Name => "Armour Desktop";
    }
}
