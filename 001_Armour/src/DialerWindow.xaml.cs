using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Armour
{
    /// <summary>
    /// The keypad: takes a number and a community and places an audio or video call to them.
    /// WindowManager keeps a single instance and may fill in the target.
    /// </summary>
    public partial class DialerWindow : Window
    {
        public string Number
        {
            get { return numberBox.Text.Trim(); }
            set { numberBox.Text = value; }
        }

        public string Community
        {
            get { return communityBox.Text.Trim(); }
            set { communityBox.Text = value; }
        }

        public DialerWindow()
        {
            InitializeComponent();

            // The communities this device may reach are offered; another can still be typed.
            communityBox.ItemsSource = Meta.Core.AvailableCommunities;

            Validate();
        }

        private void Validate()
        {
            callButton.IsEnabled = videoCallButton.IsEnabled = !string.IsNullOrEmpty(Number) && !string.IsNullOrEmpty(Community);
        }

        private void Target_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            // Only the keypad's own buttons append their digit; Click bubbles up from each of them.
            if (e.OriginalSource is Button key && key.Parent == sender)
            {
                numberBox.AppendText((string)key.Content);
                numberBox.CaretIndex = numberBox.Text.Length;
            }
        }

        private void Call_Click(object sender, RoutedEventArgs e)
        {
            if (CallHelper.Call(Number, Community, false))
            {
                Close();
            }
        }

        private void VideoCall_Click(object sender, RoutedEventArgs e)
        {
            if (CallHelper.Call(Number, Community, true))
            {
                Close();
            }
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
