// Stand-in for the Armour Desktop update package (a Windows setup program) that the updater
// downloads and starts. It only prints the arguments it was started with and records them in
// installer.log in its working folder.
using System;
using System.IO;

namespace ArmourInstaller
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var line = "Installer started with: " + string.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText("installer.log", line + Environment.NewLine);
        }
    }
}
