/*
 * Shows, for one room message, each recipient's delivery state in a list that sorts itself by
 * display name. The parameterless constructor subscribes to the core room-message-state event, and
 * OnClosing unsubscribes it. The message constructor chains to it, stores the message and binds
 * the window to itself. Once the window handle exists, the list gets its sort order and Fetch
 * runs. Fetch rebuilds the whole list from the room's stored states, and it runs again on F5 and
 * whenever a state event names this message.
 */
using Armour.Core;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Armour
{
    /// <summary>
    /// Interaction logic for GroupDeliveryWindow.xaml
    /// </summary>
    public partial class GroupDeliveryWindow : Window
    {
        #region Properties

        /// <summary>
        /// Contains the current list of recipients.
        /// </summary>
        public ObservableCollection<DeliveryPreview> Recipients { get; set; } = new ObservableCollection<DeliveryPreview>();

        #endregion


        #region Private members

        /// <summary>
        /// Stays null when the parameterless constructor is used; Fetch then leaves the recipient
        /// list empty.
        /// </summary>
        private readonly RoomMessage message;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="GroupDeliveryWindow" /> object.
        /// </summary>
        public GroupDeliveryWindow()
        {
            // Initialize
            InitializeComponent();

            // Register handlers
            Meta.Core.Handler.OnRoomMessageState += CoreHandler_OnRoomMessageState;
        }

        /// <summary>
        /// Constructs a new <see cref="GroupDeliveryWindow" /> object.
        /// </summary>
        /// <param name="message">The message to preview.</param>
        public GroupDeliveryWindow(RoomMessage message) : this()
        {
            // Set local
            this.message = message;

            // Set context
            DataContext = this;
        }
        #endregion


        #region Overrides

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Base
            base.OnSourceInitialized(e);

            // Remove size buttons
            WindowHelper.RemoveSizeButtons(this);

            // Get the default view
            if (CollectionViewSource.GetDefaultView(recipientList.ItemsSource) is CollectionView view)
            {
                // Add sorting
                var sd = new SortDescription("SortKey", ListSortDirection.Ascending);
                // The sort names the SortKey property as a string, so renaming
                // DeliveryPreview.SortKey would quietly stop the sorting without a compile error.
                view.SortDescriptions.Add(sd);
            }

            // Fetch data
            Fetch();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Free handlers
            Meta.Core.Handler.OnRoomMessageState -= CoreHandler_OnRoomMessageState;
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Fetches the recipients and delivery times for the message.
        /// </summary>
        private void Fetch()
        {
            // Clearing first lets repeated calls from F5 or state events rebuild the list without
            // duplicate rows.
            if (Recipients.Count > 0)
                Recipients.Clear();

            // Check message
            if (message != null)
            {
                // Set sent date
                string sentString = DateTimeHelper.GetPrettyTimestamp(message.Timestamp);
                // An empty formatted timestamp blanks the label rather than showing a bare "Sent:
                // ".
                if (!string.IsNullOrEmpty(sentString))
                    sentText.Text = $"Sent: {sentString}";
                else
                    sentText.Text = string.Empty;

                // Get states
                var states = Meta.Core.Rooms.GetRoomMessageStates(message.UID);
                foreach (var state in states)
                {
                    Recipients.Add(new DeliveryPreview(state));
                }
            }
        }
        #endregion


        #region Event handlers

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
            else if (e.Key == Key.F5)
            {
                e.Handled = true;
                Fetch();
            }
        }

        private void CoreHandler_OnRoomMessageState(UserData user, string messageUid, RoomMessageState state, string delayedTimestamp)
        {
            if (message?.UID == messageUid)
            {
                // The rebuild is queued on the window's dispatcher because it changes the bound
                // collection and the sentText control.
                Dispatcher.InvokeAsync(() =>
                {
                    Fetch();
                });
            }
        }
        #endregion


        #region DeliveryPreview

        public class DeliveryPreview
        {
            public Contact Contact { get; private set; }
            public string FirstLine { get; private set; }
            public string SecondLine { get; private set; }
            public string SortKey { get; private set; }
            public MessageDeliveryStatus Status { get; private set; }
            public long Timestamp { get; private set; }

            /// <summary>
            /// When the receiver's URI or community is empty, no property is set: the strings stay
            /// null, Status stays Sent (the enum's first value) and Timestamp stays 0.
            /// </summary>
            public DeliveryPreview(RemoteState state)
            {
                if (!string.IsNullOrEmpty(state.Receiver.URI) && !string.IsNullOrEmpty(state.Receiver.Community))
                {
                    Contact = Meta.Core.Contacts.GetContact(state.Receiver);

                    // Get name mapping
                    if (Meta.Lookup.TryResolve(state.Receiver.URI, state.Receiver.Community, out string realname))
                    {
                        // A resolved name is shown and sorted on, with "uri @ community" as the
                        // detail line. Otherwise the URI and community are split across the two
                        // lines, and "uri @ community" is the sort key.
                        FirstLine = realname;
                        SecondLine = $"{state.Receiver.URI} @ {state.Receiver.Community}";
                        SortKey = realname;
                    }
                    else
                    {
                        FirstLine = state.Receiver.URI;
                        SecondLine = state.Receiver.Community;
                        SortKey = $"{state.Receiver.URI} @ {state.Receiver.Community}";
                    }

                    // Display takes precedence over receipt. A state with DisplayedUTC 5 and
                    // ReceivedUTC 3 becomes Read, with ReadDate as its Timestamp. With only
                    // ReceivedUTC set, it becomes Received.
                    if (state.DisplayedUTC > 0)
                    {
                        Status = MessageDeliveryStatus.Read;
                        Timestamp = state.ReadDate;
                    }
                    else if (state.ReceivedUTC > 0)
                    {
                        Status = MessageDeliveryStatus.Received;
                        Timestamp = state.ReceivedDate;
                    }
                    else
                    {
                        // No timestamp is assigned here, so a Sent row keeps Timestamp 0.
                        Status = MessageDeliveryStatus.Sent;
                    }
                }
            }
        }
        #endregion


        #region Enumerations

        public enum MessageDeliveryStatus
        {
            Sent,
            Received,
            Read
        }
        #endregion
    }
}
