using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Armour
{
    /// <summary>
    /// Shows the exported feedback log for review before it is shared, and offers to open its
    /// folder or to write to the support address, to which the user attaches the file.
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        private readonly string fileName;

        public FeedbackWindow(string fileName)
        {
            InitializeComponent();

            this.fileName = fileName;

            pathText.Text = $"Your logs were saved to:\n{fileName}\nPlease review them, then attach the file to an e-mail to {Meta.FeedbackEmailAddress}.";
            contentBox.Text = File.ReadAllText(fileName);
        }

        private void ShowInFolder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", $"/select,\"{fileName}\"");
        }

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            // A mailto link cannot carry the attachment, so only the address and subject are
            // filled in.
            Process.Start($"mailto:{Meta.FeedbackEmailAddress}?subject={Uri.EscapeDataString(Meta.AppName + " feedback: " + Path.GetFileName(fileName))}");
        }
    }
}
