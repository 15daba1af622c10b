/*
 * Shows a dialog of whitelisted contacts who may be invited to the room named in the constructor,
 * and returns the ticked ones to the caller. OnSourceInitialized fills the picker from the core's
 * contact list and the room's participant list. Invite_Click copies the picker's selection into
 * Selection and sets DialogResult to true, so callers should read Selection only after a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Armour.Core;

namespace Armour
{
    // Dialog for picking contacts to invite into a group room
    public partial class InviteToGroupWindow : Window
    {
        public List<Contact> Selection { get; private set; } = new List<Contact>();

        /// <summary>
        /// Stays empty when the parameterless constructor is used; it names the room whose
        /// participants are filtered out.
        /// </summary>
        private readonly string roomName = string.Empty;

        public InviteToGroupWindow()
        {
            InitializeComponent();
        }

        public InviteToGroupWindow(string roomName) : this()
        {
            this.roomName = roomName;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.RemoveSizeButtons(this);

            List<Contact> allContacts = Meta.Core.Contacts.GetContacts();
            List<RoomParticipant> participants = Meta.Core.Rooms.GetRoomParticipants(roomName);

            foreach (Contact contact in allContacts)
            {
                if (!CoreHelper.IsWhitelisted(contact))
                {
                    continue;
                }

                // Participants are matched to contacts by User equality; a contact with no
                // participant record is always offered.
                RoomParticipant participant = participants.FirstOrDefault(p => p.User == contact.User);
                if (participant == null)
                {
                    contacts.Contacts.Add(new ContactPicker.ContactPreview(contact, true));
                }
                else
                {
                    // Only the None, Left, Removed and Declined states let an existing participant
                    // be invited again; any other state keeps the contact out of the list.
                    switch (participant.State)
                    {
                        case RoomParticipant.ParticipantState.None:
                        case RoomParticipant.ParticipantState.Left:
                        case RoomParticipant.ParticipantState.Removed:
                        case RoomParticipant.ParticipantState.Declined:
                            contacts.Contacts.Add(new ContactPicker.ContactPreview(contact, true));
                            break;
                    }
                }
            }
        }

        private void Invite_Click(object sender, RoutedEventArgs e)
        {
            Selection.AddRange(contacts.GetSelection());
            DialogResult = true;
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marking the key handled stops further processing; DialogResult stays unset, so
                // ShowDialog returns false.
                e.Handled = true;
                Close();
            }
        }
    }
}
