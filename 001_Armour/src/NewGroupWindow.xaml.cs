/*
 * Creates a group chat room from a name and a set of picked contacts. Create_Click checks the
 * input and the connection, stores a participant list under a random room name and asks XMPP to
 * join that room. The OnRoomCreated handler is subscribed in the constructor and removed on
 * closing. It invites the stored participants that have not joined and closes the dialog with a
 * true result. IsInProgress stays true from the request until that callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Armour.Core;

namespace Armour
{
    public partial class NewGroupWindow : Window, INotifyPropertyChanged
    {
        private List<Contact> cached;

        private bool isInProgress;

        /// <summary>
        /// An auto-property with no notification of its own; Name_TextChanged raises
        /// PropertyChanged after each update.
        /// </summary>
        public bool HasValidName { get; set; }

        public bool IsInProgress
        {
            get { return isInProgress; }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // notifies once.
                if (isInProgress != value)
                {
                    isInProgress = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInProgress)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public NewGroupWindow()
        {
            InitializeComponent();

            groupNameBox.MaxLength = 1024;

            Meta.Core.Handler.OnRoomCreated += CoreHandler_OnRoomCreated;

            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.RemoveSizeButtons(this);

            // Passing true excludes the user's own contact; gateways are left out by default.
            contacts.Load(true);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Unsubscribing here keeps the shared core handler from calling into a closed window.
            Meta.Core.Handler.OnRoomCreated -= CoreHandler_OnRoomCreated;
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            HasValidName = !string.IsNullOrWhiteSpace(groupNameBox.Text);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasValidName)));
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            List<Contact> selectedContacts = contacts.GetSelection();

            // Nothing happens when the name is blank or no contact is picked.
            if (!string.IsNullOrWhiteSpace(groupNameBox.Text) && selectedContacts.Count > 0)
            {
                if (!Meta.Connect.IsXMPPConnected)
                {
                    MessageBox.Show("You need to be online to create a new group!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                IsInProgress = true;

                cached = selectedContacts;

                // A fresh 32-character lowercase room name, under which the participant rows
                // stored below are found again.
                string roomName = StringHelper.RandomStringLower(32);

                List<RoomParticipant> participants = new List<RoomParticipant>();

                foreach (Contact contact in selectedContacts)
                {
                    // The user is skipped here and added once below with Join state and Admin
                    // affiliation, which also keeps OnRoomCreated from inviting them.
                    if (Meta.Core.IsSelf(contact))
                    {
                        continue;
                    }

                    RoomParticipant participant = new RoomParticipant()
                    {
                        RoomName = roomName,
                        User = contact.User,
                        State = RoomParticipant.ParticipantState.Unknown,
                        Affiliation = RoomParticipant.ParticipantAffiliation.Unknown,
                        IsInviteReceived = false,
                        Timestamp = DateTimeHelper.Now()
                    };

                    participants.Add(participant);
                }

                RoomParticipant self = new RoomParticipant()
                {
                    RoomName = roomName,
                    User = Meta.Core.User,
                    State = RoomParticipant.ParticipantState.Join,
                    Affiliation = RoomParticipant.ParticipantAffiliation.Admin,
                    IsInviteReceived = false,
                    Timestamp = DateTimeHelper.Now()
                };

                participants.Add(self);

                // OnRoomCreated reads these stored participants by room name to send the invites,
                // so they are stored before the room is joined.
                Meta.Core.Rooms.AddRoomParticipants(participants);

                Meta.Core.XMPP.JoinRoom(roomName, groupNameBox.Text.Trim());
            }
        }

        private void CoreHandler_OnRoomCreated(string roomName)
        {
            foreach (RoomParticipant participant in Meta.Core.Rooms.GetRoomParticipants(roomName))
            {
                // Only participants not in Join state are invited. Each invite runs as its own
                // background task and is not awaited, so the window closes without waiting for
                // them.
                if (!participant.IsSelf() && participant.State != RoomParticipant.ParticipantState.Join)
                {
                    Task.Run(() =>
                    {
                        Meta.Core.XMPP.InviteToRoom(roomName, participant.User);
                    });
                }
            }

            // Dispatcher.Invoke runs the property change and Close on the window's thread; a true
            // DialogResult reports success to the caller of ShowDialog.
            Dispatcher.Invoke(() =>
            {
                IsInProgress = false;

                DialogResult = true;
                Close();
            });
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marking the key handled stops Escape from reaching other handlers before the
                // window closes.
                e.Handled = true;

                Close();
            }
        }
    }
}
