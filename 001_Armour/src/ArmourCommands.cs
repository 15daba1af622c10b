/*
 * Declares the app's shared routed commands as static fields, each made once with the text shown
 * for it, its own field name as command name, and this class as owner type; an element that raises
 * one reaches the nearest handler bound above it in the element tree.
 */
using System.Windows.Input;

namespace Armour
{
    /// <summary>
    /// The app's routed commands. ActionManager binds their handlers to every Window and
    /// ContextMenu.
    /// </summary>
    public static class ArmourCommands
    {
        /// <summary>
        /// nameof keeps each command's name equal to its field, and a menu item with no header of
        /// its own shows the first argument.
        /// </summary>
        public static readonly RoutedUICommand NewContact = new RoutedUICommand("New contact", nameof(NewContact), typeof(ArmourCommands));
        public static readonly RoutedUICommand NewGroup = new RoutedUICommand("New group", nameof(NewGroup), typeof(ArmourCommands));
        public static readonly RoutedUICommand ImportContacts = new RoutedUICommand("Import contacts", nameof(ImportContacts), typeof(ArmourCommands));
        public static readonly RoutedUICommand ExportContacts = new RoutedUICommand("Export contacts", nameof(ExportContacts), typeof(ArmourCommands));
        /// <summary>
        /// Shown text and name may differ: this command reads Keypad.
        /// </summary>
        public static readonly RoutedUICommand LaunchDialer = new RoutedUICommand("Keypad", nameof(LaunchDialer), typeof(ArmourCommands));
        public static readonly RoutedUICommand LaunchChatterBox = new RoutedUICommand("New chat", nameof(LaunchChatterBox), typeof(ArmourCommands));
        public static readonly RoutedUICommand Settings = new RoutedUICommand("Settings", nameof(Settings), typeof(ArmourCommands));
        public static readonly RoutedUICommand UserInformation = new RoutedUICommand("My information", nameof(UserInformation), typeof(ArmourCommands));
        public static readonly RoutedUICommand About = new RoutedUICommand("About", nameof(About), typeof(ArmourCommands));
    }
}
