/*
 * Shows a rename dialog prefilled with the room's current subject when the room is found. Each
 * text change recomputes HasValidName and raises PropertyChanged, so bindings can react. Rename
 * stores NewName and confirms only for non-whitespace text, while Escape closes without
 * confirming.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Armour.Core;

namespace Armour
{
    public partial class RenameGroupWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public bool HasValidName { get; set; }

        public string NewName { get; private set; } = string.Empty;

        private readonly string roomName = string.Empty;


        public RenameGroupWindow()
        {
            InitializeComponent();

            // Binding against the window itself lets the XAML reach HasValidName.
            DataContext = this;
        }

        public RenameGroupWindow(string roomName) : this()
        {
            this.roomName = roomName;

            Room? room = Meta.Core.Rooms.GetRoom(roomName);

            if (room != null)
                this.groupNameBox.Text = room.Subject;
        }


        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            HasValidName = !string.IsNullOrWhiteSpace(groupNameBox.Text);
            // The auto-property setter raises nothing, so the notification is raised by hand here.
            PropertyChanged?.Invoke(this, new(nameof(HasValidName)));
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(groupNameBox.Text)) return;
            NewName = groupNameBox.Text;
            // A true DialogResult tells the ShowDialog caller to read NewName. Closing by Escape
            // leaves it unset, so ShowDialog returns false.
            DialogResult = true;
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}
