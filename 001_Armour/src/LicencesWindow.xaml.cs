/*
 * Builds the licences dialog's text once, in the constructor, and puts it in a single text box.
 * Each listed package adds its assembly name and loaded version, a licence line and a blank line.
 * The core's third-party libraries then follow as bare name and version lines, and the full MIT
 * text closes the list. Escape closes the window.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Armour.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using NAudio.MediaFoundation;
using NAudio.Wave;

namespace Armour
{
    /// <summary>
    /// Lists the third party libraries the application ships with and their licences.
    /// </summary>
    public partial class LicencesWindow : Window
    {
        private const string MitLicence =
            "Permission is hereby granted, free of charge, to any person obtaining a copy of this software and associated documentation files (the \"Software\"), to deal in the Software without restriction, including without limitation the rights to use, copy, modify, merge, publish, distribute, sublicense, and/or sell copies of the Software, and to permit persons to whom the Software is furnished to do so, subject to the following conditions:\n\n" +
            "The above copyright notice and this permission notice shall be included in all copies or substantial portions of the Software.\n\n" +
            "THE SOFTWARE IS PROVIDED \"AS IS\", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE SOFTWARE.";

        public LicencesWindow()
        {
            InitializeComponent();

            var text = new StringBuilder();

            // The application's own packages, with the versions actually loaded.
            AppendLibrary(text, typeof(ObservableObject).Assembly, "MIT License, Copyright (c) .NET Foundation and Contributors");
            AppendLibrary(text, typeof(ServiceCollection).Assembly, "MIT License, Copyright (c) .NET Foundation and Contributors");
            AppendLibrary(text, typeof(WaveFormat).Assembly, "MIT License, Copyright (c) Mark Heath");
            AppendLibrary(text, typeof(WaveInEvent).Assembly, "MIT License, Copyright (c) Mark Heath");
            AppendLibrary(text, typeof(MediaFoundationEncoder).Assembly, "MIT License, Copyright (c) Mark Heath");

            // The core reports the third party libraries it is built with.
            ArmourCoreLibDetails libVersions = Meta.Core?.Mediator?.LibraryVersions;
            // When Meta.Core, its Mediator or LibraryVersions is null, the core's list is left out
            // and only the packages and the licence text are shown.
            if (libVersions != null)
            {
                foreach (LibraryDetails lib in libVersions.ThirdParty)
                {
                    // Core entries get no licence line or blank line, so they run together one per
                    // line.
                    text.AppendLine(lib.Name + " " + lib.Version);
                }
            }

            // The blank line separates the last library entry from the licence heading.
            text.AppendLine();
            text.AppendLine("MIT License");
            text.AppendLine();
            text.Append(MitLicence);

            licencesBox.Text = text.ToString();
        }

        private static void AppendLibrary(StringBuilder text, Assembly assembly, string licence)
        {
            var name = assembly.GetName();
            text.AppendLine($"{name.Name} {name.Version}");
            text.AppendLine(licence);
            text.AppendLine();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // PreviewKeyDown tunnels, so this runs before the focused text box sees Escape;
                // marking the key handled keeps the text box from acting on it.
                e.Handled = true;
                Close();
            }
        }
    }
}
