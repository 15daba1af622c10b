using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// The chat of one group: its messages and events, the composer, and the dialogs that invite
    /// contacts to the group and rename it.
    /// </summary>
    public partial class GroupChatWindow : ArmourChatWindowBase
    {
        /// <summary>
        /// Never null: a room that is not stored yet is kept by its name alone.
        /// </summary>
        public Room Room { get; private set; }

        public GroupChatWindow(string roomName)
        {
            InitializeComponent();

            Room = Meta.Core.Rooms.GetRoom(roomName) ?? new Room { Name = roomName };
            UpdateTitle();

            Init(messageList, messageBox);
            InitComposer(burnOptions, burnButton, attachments, audioNote);
            InitForwarding(forwardPanel, forwardContacts, forwardGroups);

            var (mode, seconds) = Meta.Messages.FindBurnDefaults(roomName);
            ApplyBurnDefaults(mode, seconds);
            burnOptions.Persistence = BurnOptionsPicker.PersistenceType.Group;

            ShowMessages(Meta.Core.Rooms.FindRoomMessages(roomName));

            // Paired with the unsubscribes in OnClosing, so a closed window is not kept alive.
            Meta.Messages.SubscribeToSingleRoomMessageUpdateNotifications(roomName, Messages_RoomMessageUpdated);
            Meta.Messages.RoomModified += Messages_RoomModified;
            Meta.Files.SubscribeToIncomingFileNotifications(roomName, Files_IncomingFile);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            Meta.Messages.UnsubscribeFromSingleRoomMessageUpdateNotifications(Room.Name, Messages_RoomMessageUpdated);
            Meta.Messages.RoomModified -= Messages_RoomModified;
            Meta.Files.UnsubscribeFromIncomingFileNotifications(Room.Name, Files_IncomingFile);
        }

        protected override void RefreshMessageInPlace(MessageBase msg)
        {
            RevealMessage(Meta.Core.Rooms.FindRoomMessage(msg.UID) ?? msg);
        }

        protected override void SendText(string text, MessageBurnMode burnMode, uint burnTime)
        {
            Meta.Messages.ComposeRoom(Room.Name, text, burnMode, burnTime);
        }

        protected override void SendFile(string filePath, MessageBurnMode burnMode, uint burnTime, ImageHandlingStrategy imageSetup)
        {
            Meta.Files.EnqueueRoomUpload(filePath, Room.Name, burnMode, burnTime, null, imageSetup);
        }

        protected override void RememberBurnOptions(MessageBurnMode burnMode, uint burnTime)
        {
            Room.DefaultMessageBurnMode = burnMode;
            Room.DefaultMessageBurnTime = burnTime;
            Meta.Core.Rooms.UpdateRoom(Room);
        }

        private void UpdateTitle()
        {
            Title = Room.Subject ?? "Group chat";
        }

        private void Messages_RoomMessageUpdated(RoomMessage message)
        {
            Dispatcher.InvokeAsync(() => ShowMessage(message));
        }

        /// <summary>
        /// Picks up a new subject or status of this room.
        /// </summary>
        private void Messages_RoomModified(string roomName)
        {
            if (roomName == Room.Name)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    Room = Meta.Core.Rooms.GetRoom(roomName) ?? Room;
                    UpdateTitle();
                });
            }
        }

        private void Files_IncomingFile(string id)
        {
            ShowMessage(Meta.Core.Rooms.FindRoomMessage(id));
        }

        private void Invite_Click(object sender, RoutedEventArgs e)
        {
            if (!Meta.Connect.IsXMPPConnected)
            {
                MessageBox.Show("You need to be online to invite contacts!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var dialog = new InviteToGroupWindow(Room.Name)
            {
                Owner = this
            };

            if (dialog.ShowDialog() == true)
            {
                string roomName = Room.Name;
                foreach (Contact contact in dialog.Selection)
                {
                    // As for a new group, each invite runs as its own pool task.
                    Task.Run(() =>
                    {
                        Meta.Core.XMPP.InviteToRoom(roomName, contact.User);
                    });
                }
            }
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            if (!Meta.Connect.IsXMPPConnected)
            {
                MessageBox.Show("You need to be online to rename the group!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var dialog = new RenameGroupWindow(Room.Name)
            {
                Owner = this
            };

            if (dialog.ShowDialog() == true)
            {
                Meta.Core.XMPP.ChangeRoomSubject(Room.Name, dialog.NewName.Trim());

                Room = Meta.Core.Rooms.GetRoom(Room.Name) ?? Room;
                UpdateTitle();

                // The core stores the "subject changed" event at once but reports only other
                // users' room messages, so this window and the inbox are told of it here.
                RoomMessage subjectChanged = Meta.Core.Rooms.FindRoomMessages(Room.Name).LastOrDefault(m => m.ParseRoomEvent() == RoomEvent.SubjectChanged);
                if (subjectChanged != null)
                {
                    Meta.Messages.NotifyAboutCoreOriginatedMessage(Room.Name, subjectChanged);
                }
            }
        }
    }
}
