using System;
using System.Windows;
using System.Windows.Input;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Shows one entry of the call log. WindowManager keeps one window per call and the recent
    /// calls view closes it when the entry is deleted.
    /// </summary>
    public partial class CallInfoWindow : Window
    {
        public CallInfo Call { get; private set; }

        public CallInfoWindow(CallInfo call)
        {
            InitializeComponent();

            Call = call;

            nameText.Text = Meta.Lookup.Resolve(call.User);
            userText.Text = $"{call.User.URI} @ {call.User.Community}";

            typeText.Text = CallHelper.Describe(call);

            timeText.Text = DateTimeOffset.FromUnixTimeSeconds(call.Timestamp).ToLocalTime().ToString("f");
            durationText.Text = "Duration: " + TimeSpan.FromSeconds(call.Duration).ToString(@"h\:mm\:ss");
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
