/*
 * Wires the application's routed UI commands to their handlers and makes each one executable. The
 * constructor pairs every command with an execute handler and a CanExecute handler that always
 * allows it. It registers those pairs as class-level bindings on Window and ContextMenu, so any
 * window or context menu can raise them. Most handlers open a modal dialog owned by a parent or
 * the main window, or pass the request to Meta.Windows. Creating a contact also broadcasts a
 * ContactAddedMessage once the contact has been stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Armour.Messaging;
using Armour.Core;
using Armour.Helpers;
using Armour.Interfaces;

using Tuple = System.Tuple;

namespace Armour
{
    /// <summary>
    /// Manages the commands system for the UI.
    /// </summary>
    public class ActionManager
    {
        /// <summary>
        /// Class-level registration covers every instance of the type, including windows created
        /// after this constructor runs.
        /// </summary>
        public ActionManager()
        {
            // Setup a list of command bindings so we can easily set them in bulk
            // at run time.
            var bindings = new System.Collections.Generic.List<CommandBinding>
            {
                // Tooling and Applications Commands
                new(ArmourCommands.NewContact, Command_NewContact, CommandHandler_AlwaysOn),
                new(ArmourCommands.NewGroup, Command_NewGroup, CommandHandler_AlwaysOn),
                new(ArmourCommands.ImportContacts, Command_ImportContacts, CommandHandler_AlwaysOn),
                new(ArmourCommands.ExportContacts, Command_ExportContacts, CommandHandler_AlwaysOn),
                new(ArmourCommands.LaunchDialer, Command_LaunchDialer, CommandHandler_AlwaysOn),
                new(ArmourCommands.LaunchChatterBox, Command_LaunchChatterBox, CommandHandler_AlwaysOn),
                new(ArmourCommands.Settings, Command_Settings, CommandHandler_AlwaysOn),
                new(ArmourCommands.UserInformation, Command_UserInformation, CommandHandler_AlwaysOn),
                new(ArmourCommands.About, Command_About, CommandHandler_AlwaysOn),
                new(ApplicationCommands.Help, Command_Help, CommandHandler_AlwaysOn)
            };

            foreach (var binding in bindings)
            {
                CommandManager.RegisterClassCommandBinding(typeof(Window), binding);
                // Context menus route commands through their own tree rather than the owning
                // window's, so the same binding is also registered on ContextMenu.
                CommandManager.RegisterClassCommandBinding(typeof(ContextMenu), binding);
            }
        }

        #region Commands

        private void Command_NewContact(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter other than the two tuple shapes, including null, leaves all three
            // values null. For example, Tuple.Create("123", "abc") sets number "123" and community
            // "abc", and the dialog is owned by the main window.
            string number = null;
            string community = null;
            Window parentWindow = null;
            // We accept tuples as they are used elsewhere in the app.
            if (e.Parameter is Tuple<string, string> args)
            {
                (number, community) = args;
            }
            else if (e.Parameter is Tuple<string, string, Window> more)
            {
                (number, community, parentWindow) = more;
            }

            // Null values become empty strings, so the editor opens with blank fields.
            var dlg = new ContactEditorWindow
            {
                Number = number ?? string.Empty,
                Community = community ?? string.Empty,
                Owner = parentWindow ?? App.Self.MainWindow
            };
            // ShowDialog returns a nullable bool, and only an explicit true, meaning the user
            // confirmed, stores the contact. Cancelling or closing the dialog adds nothing.
            if (dlg.ShowDialog() == true)
            {
                var contact = new Contact();
                dlg.Apply(contact);
                // The contact is passed by ref, so Add may replace the instance the editor filled
                // in.
                Meta.Contacts.Add(ref contact);

                // Inform UI to update where necessary.
                var message = new ContactAddedMessage();
                // The message is sent only after Add, so receivers that reload the list can see
                // the new contact.
                WeakReferenceMessenger.Default.Send(message);
            }
        }

        private void Command_NewGroup(object sender, ExecutedRoutedEventArgs e)
        {
            Window parentWindow = null;
            // When OriginalSource is not a Control, parentWindow stays null and the dialog falls
            // back to the main window as owner.
            if (e.OriginalSource is Control control)
            {
                // OriginalSource may not always be a Control, and will get
                // set to the Window behind the Welcome window otherwise
                parentWindow = Window.GetWindow(control);
            }

            var dlg = new NewGroupWindow
            {
                Owner = parentWindow ?? App.Self.MainWindow
            };
            dlg.ShowDialog();
        }

        private void Command_ImportContacts(object sender, ExecutedRoutedEventArgs e)
        {
            var io = new ContactsIO(App.Self.MainWindow);
            // The contacts service is refreshed only when Import reports success.
            if (io.Import())
            {
                // After import, update the contacts lookup
                App.Self.Services.GetService<IContactsService>().Import();
            }
        }

        private void Command_ExportContacts(object sender, ExecutedRoutedEventArgs e)
        {
            var io = new ContactsIO(App.Self.MainWindow);
            // All four parameters are passed as null.
            io.Export(null, null, null, null);
        }

        private void Command_LaunchDialer(object sender, ExecutedRoutedEventArgs e)
        {
            Meta.Windows.LaunchDialer(null, null);
        }

        private void Command_LaunchChatterBox(object sender, ExecutedRoutedEventArgs e)
        {
            Meta.Windows.LaunchChatterBox();
        }

        private void Command_Settings(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new SettingsWindow
            {
                Owner = App.Self.MainWindow
            };
            dlg.ShowDialog();
        }

        private void Command_UserInformation(object sender, ExecutedRoutedEventArgs e)
        {
            Meta.Windows.LaunchAboutUser();
        }

        private void Command_About(object sender, ExecutedRoutedEventArgs e)
        {
            Meta.Windows.LaunchAbout();
        }

        private void Command_Help(object sender, ExecutedRoutedEventArgs e)
        {
            // This disregards OriginalSource, because Help commands are global rather
            // than specific to a window (such as DataGrid controls).
            Meta.Windows.LaunchHelp();
        }

        #endregion

        /// <summary>
        /// This is the CanExecute handler for every binding above, so none of these commands is
        /// ever disabled.
        /// </summary>
        private void CommandHandler_AlwaysOn(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
