using System;

namespace Armour.Interfaces
{
    /// <summary>
    /// Name, version and copyright of the application.
    /// </summary>
    public interface IAppInfoService
    {
        Version Version { get; }

        string Copyright { get; }

        string Name { get; }
    }
}
