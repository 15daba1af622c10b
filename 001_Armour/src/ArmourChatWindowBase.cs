using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Armour.Core;

namespace Armour
{
    public abstract class ArmourChatWindowBase : Window
    {
        public bool IsActiveOrOpening => isOpening || IsActive;

        /// <summary>
        /// Starts true so IsActiveOrOpening holds before the window has a native handle;
        /// OnSourceInitialized clears it once the handle exists.
        /// </summary>
        private bool isOpening = true;
        private ListView listView;
        private TextBox newMessageBox;

        /// <summary>
        /// The messages shown, oldest first, one bubble each.
        /// </summary>
        private readonly ObservableCollection<MessageBase> messages = new ObservableCollection<MessageBase>();

        /// <summary>
        /// IDs of burn-after-reading messages whose placeholder was seen, so they show their
        /// contents even before their burn is scheduled.
        /// </summary>
        private readonly HashSet<long> revealed = new HashSet<long>();

        private BurnOptionsPicker burnOptions;
        private Button burnButton;
        private AttachmentTray attachments;
        private AudioNote audioNote;

        private FrameworkElement forwardPanel;
        private ContactPicker forwardContacts;
        private GroupPicker forwardGroups;
        private MessageBase forwarded;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            isOpening = false;
        }

        public void Init(ListView mainListView, TextBox mainTextEntry)
        {
            // Init must run before any Signal, check or scroll method, since they all dereference
            // listView.
            listView = mainListView ?? throw new ArgumentNullException(nameof(mainListView));
            newMessageBox = mainTextEntry ?? throw new ArgumentNullException(nameof(mainTextEntry));

            newMessageBox.MaxLength = 2000;
            newMessageBox.SpellCheck.IsEnabled = Meta.Settings.UseSpellCheck;

            listView.ItemsSource = messages;
        }

        /// <summary>
        /// Joins the composer's parts: the burn options and the button that shows them, the
        /// attachment tray and the audio note recorder. Sending uses the window's SendText and
        /// SendFile.
        /// </summary>
        protected void InitComposer(BurnOptionsPicker burnPicker, Button burnToggle, AttachmentTray tray, AudioNote note)
        {
            burnOptions = burnPicker;
            burnButton = burnToggle;
            attachments = tray;
            audioNote = note;

            burnOptions.PropertyChanged += BurnOptions_PropertyChanged;
            attachments.Changed += Attachments_Changed;
            audioNote.Ready += AudioNote_Ready;
            audioNote.Cancelled += AudioNote_Cancelled;

            UpdateBurnButton();
        }

        /// <summary>
        /// Joins the panel that picks the contacts and groups a message is forwarded to.
        /// </summary>
        protected void InitForwarding(FrameworkElement panel, ContactPicker contacts, GroupPicker groups)
        {
            forwardPanel = panel;
            forwardContacts = contacts;
            forwardGroups = groups;
        }

        public void SignalMessageLayout(ArmourMessageViewerBase messageViewer)
        {
            if (WindowHelper.IsChildVisible(messageViewer, listView))
            {
                App.Self.Dispatcher.InvokeAsync(() =>
                {
                    Meta.Messages.SendReadNotification(messageViewer.MessageData);
                });
            }
        }

        public void SignalPlaceholder(BurnPlaceholderViewer placeholder)
        {
            // Placeholders refresh only while the window is active, unlike read receipts, which
            // need visibility alone.
            if (IsActive && WindowHelper.IsChildVisible(placeholder, listView))
            {
                App.Self.Dispatcher.InvokeAsync(() =>
                {
                    RefreshMessageInPlace(placeholder.MessageData);
                });
            }
        }

        protected abstract void RefreshMessageInPlace(MessageBase msg);

        protected abstract void SendText(string text, MessageBurnMode burnMode, uint burnTime);

        protected abstract void SendFile(string filePath, MessageBurnMode burnMode, uint burnTime, ImageHandlingStrategy imageSetup);

        /// <summary>
        /// Stores the burn options as the default for every message sent from this window.
        /// </summary>
        protected abstract void RememberBurnOptions(MessageBurnMode burnMode, uint burnTime);

        protected void CheckMessageVisibility()
        {
            for (int i = 0; i < listView.Items.Count; i++)
            {
                MessageBase message = (listView.Items[i] as MessageBase);

                if (message != null && message.NeedsDisplayNotification)
                {
                    // ContainerFromIndex returns null for items without a generated container, so
                    // such messages are skipped until a later check.
                    if (listView.ItemContainerGenerator.ContainerFromIndex(i) is ListViewItem item && WindowHelper.IsChildVisible(item, this))
                    {
                        // The read notification is queued on the dispatcher rather than sent
                        // inside the loop or layout pass.
                        App.Self.Dispatcher.InvokeAsync(() =>
                        {
                            Meta.Messages.SendReadNotification(message);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the messages shown. Deleted messages are left out, burned ones stay as such.
        /// </summary>
        protected void ShowMessages(IEnumerable<MessageBase> source)
        {
            messages.Clear();

            foreach (MessageBase message in source)
            {
                if (message.State != MessageState.Deleted || IsBurned(message))
                {
                    messages.Add(message);
                }
            }

            ScrollToBottom();
        }

        /// <summary>
        /// Shows a new or changed message, matched by its store ID, since uploads change their
        /// UID. A changed or burned message gets a new bubble; a deleted one is removed.
        /// </summary>
        protected void ShowMessage(MessageBase message)
        {
            if (message == null)
            {
                return;
            }

            int index = -1;
            for (int i = 0; i < messages.Count; i++)
            {
                if (messages[i].ID == message.ID)
                {
                    index = i;
                    break;
                }
            }

            if (message.State == MessageState.Deleted && !IsBurned(message))
            {
                if (index >= 0)
                {
                    messages.RemoveAt(index);
                }
            }
            else if (index >= 0)
            {
                messages.RemoveAt(index);
                messages.Insert(index, message);
            }
            else
            {
                messages.Add(message);
                ScrollToBottom();
            }
        }

        /// <summary>
        /// Shows the contents of a message whose placeholder was seen.
        /// </summary>
        protected void RevealMessage(MessageBase message)
        {
            revealed.Add(message.ID);
            ShowMessage(message);
        }

        /// <summary>
        /// Each list item is a message; the element its template holds is given the bubble that
        /// shows it when it loads, and a new one when it is reused for another message.
        /// </summary>
        protected void Bubble_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ContentControl host && host.DataContext is MessageBase message && host.Tag != message)
            {
                host.Tag = message;
                host.Content = CreateBubble(message);
            }
        }

        /// <summary>
        /// The sweep over the list also reaches hidden burn-after-reading messages, whose read
        /// notification starts their burn, so it runs only while the window is active, as
        /// placeholders refresh.
        /// </summary>
        protected void MessageList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (IsActive)
            {
                CheckMessageVisibility();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (listView != null)
            {
                CheckMessageVisibility();

                // A new layout pass lets the placeholders in view signal now that the window is
                // active.
                listView.InvalidateArrange();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (audioNote != null)
            {
                audioNote.Ready -= AudioNote_Ready;
                audioNote.Cancelled -= AudioNote_Cancelled;
                audioNote.Stop();
            }

            if (attachments != null)
            {
                // The tray keeps recordings on disk, and one not sent is of no further use.
                foreach (var item in attachments.Items)
                {
                    if (item.IsAudioNote)
                    {
                        FileHelper.DeleteOrEnqueueForDeletion(item.FilePath);
                    }
                }
                attachments.Clear();
            }
        }

        // A time-sensitive message whose contents were deleted has burned
        private static bool IsBurned(MessageBase message)
        {
            return message.State == MessageState.Deleted && message.MessageType == MessageType.Ephemeral;
        }

        private FrameworkElement CreateBubble(MessageBase message)
        {
            if (IsBurned(message))
            {
                var burned = new ArmourMessageViewerBase { MessageData = message, Content = new TextBlock { Text = ArmourStrings.CharredMessage } };
                burned.Init();
                return new IncomingChatBubble(burned) { HorizontalAlignment = HorizontalAlignment.Left };
            }

            if (message is RoomMessage roomMessage && roomMessage.IsEvent)
            {
                var eventViewer = new RoomEventViewer { MessageData = message };
                eventViewer.Init();
                return new EventChatBubble(eventViewer) { HorizontalAlignment = HorizontalAlignment.Center };
            }

            if (message.IsFromMe)
            {
                var outgoing = new ArmourMessageViewerBase { MessageData = message };
                outgoing.Init();
                return new OutgoingChatBubble(outgoing) { HorizontalAlignment = HorizontalAlignment.Right };
            }

            // As in the chat list, a message that burns after reading stays hidden until it is
            // opened and its burn is scheduled.
            ArmourMessageViewerBase incoming = (message.BurnMode == MessageBurnMode.OnRead && !Meta.Messages.IsBurnScheduled(message.UID) && !revealed.Contains(message.ID))
                ? new BurnPlaceholderViewer()
                : new ArmourMessageViewerBase();
            incoming.MessageData = message;
            incoming.Init();
            return new IncomingChatBubble(incoming) { HorizontalAlignment = HorizontalAlignment.Left };
        }

        #region Composer

        /// <summary>
        /// Sends the text and the attachments with the chosen burn options. A burn with no time
        /// set is not sent; the options are shown instead.
        /// </summary>
        protected void Send()
        {
            string text = newMessageBox.Text;
            bool hasText = !string.IsNullOrWhiteSpace(text);

            if (!hasText && !attachments.HasItems)
            {
                return;
            }

            if (!burnOptions.IsBurnTimeValid)
            {
                burnOptions.Visibility = Visibility.Visible;
                return;
            }

            MessageBurnMode burnMode = burnOptions.BurnMode;
            uint burnTime = burnOptions.BurnTime;

            if (hasText)
            {
                SendText(text, burnMode, burnTime);
            }

            foreach (var item in attachments.Items)
            {
                // The upload takes a copy of the file straight away, so the recording of an audio
                // note, which the tray never deletes, can go now.
                SendFile(item.FilePath, burnMode, burnTime, attachments.ImageSetup);

                if (item.IsAudioNote)
                {
                    FileHelper.DeleteOrEnqueueForDeletion(item.FilePath);
                }
            }

            if (burnOptions.IsRememberChecked)
            {
                RememberBurnOptions(burnMode, burnTime);
            }

            attachments.Clear();
            newMessageBox.Clear();
        }

        protected void StartAudioNote()
        {
            audioNote.Visibility = Visibility.Visible;
            audioNote.Start();
        }

        /// <summary>
        /// Shows the conversation's burn defaults. Default mode, which leaves the choice to the
        /// sender, shows as off like any mode the picker does not offer.
        /// </summary>
        protected void ApplyBurnDefaults(MessageBurnMode burnMode, ulong burnTime)
        {
            burnOptions.BurnMode = burnMode;
            burnOptions.BurnTime = (uint)burnTime;
        }

        protected void Send_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        protected void Attach_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Attach files",
                Multiselect = true
            };

            if (dialog.ShowDialog(this) == true)
            {
                foreach (string file in dialog.FileNames)
                {
                    attachments.Items.Add(AttachmentTray.AttachmentItem.FromExternalFile(file));
                }
            }
        }

        protected void AudioNote_Click(object sender, RoutedEventArgs e)
        {
            StartAudioNote();
        }

        protected void Burn_Click(object sender, RoutedEventArgs e)
        {
            burnOptions.Visibility = (burnOptions.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateBurnButton()
        {
            burnButton.Content = burnOptions.IsBurnEnabled
                ? $"Burn: {burnOptions.BurnMode.ToDescriptionLC()}, {BurnHelper.GetPrettyTimestamp((int)burnOptions.BurnTime)}"
                : $"Burn: {burnOptions.BurnMode.ToDescriptionLC()}";
        }

        private void BurnOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateBurnButton();
        }

        private void Attachments_Changed()
        {
            attachments.Visibility = attachments.HasItems ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The recording goes into the tray and is sent at once, with anything else waiting.
        /// </summary>
        private void AudioNote_Ready(string filePath)
        {
            audioNote.Stop();
            audioNote.Visibility = Visibility.Collapsed;

            attachments.Items.Add(AttachmentTray.AttachmentItem.FromAudioNote(filePath));
            Send();
        }

        private void AudioNote_Cancelled()
        {
            audioNote.Stop();
            audioNote.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Forwarding

        /// <summary>
        /// Offers the contacts, and the groups when group chat is on, to forward the message to.
        /// </summary>
        public void BeginForward(MessageBase message)
        {
            forwarded = message;

            forwardContacts.Contacts.Clear();
            forwardContacts.Load(true);

            forwardGroups.Groups.Clear();
            if (Meta.Settings.HasGroupChat)
            {
                forwardGroups.Load();
            }
            forwardGroups.Visibility = Meta.Settings.HasGroupChat ? Visibility.Visible : Visibility.Collapsed;

            forwardPanel.Visibility = Visibility.Visible;
        }

        protected void ForwardSend_Click(object sender, RoutedEventArgs e)
        {
            if (forwarded != null)
            {
                ForwardMessage(forwarded, forwardContacts.GetSelection(), forwardGroups.GetSelection());
            }
            EndForward();
        }

        protected void ForwardCancel_Click(object sender, RoutedEventArgs e)
        {
            EndForward();
        }

        private void EndForward()
        {
            forwarded = null;
            forwardPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the text, or a plain copy of the attachment, to each contact and group with
        /// their own burn defaults, as replies from a notification are sent.
        /// </summary>
        private void ForwardMessage(MessageBase message, List<Contact> contacts, List<Room> rooms)
        {
            string filePath = null;

            if (!string.IsNullOrEmpty(message.RelativeFile))
            {
                filePath = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID(), Path.GetFileName(message.RelativeFile));
                FileHelper.ValidateFolderForFile(filePath);

                if (!ArmourMessageViewerBase.DecryptAttachment(message, filePath))
                {
                    FileHelper.DeleteOrEnqueueForDeletion(Path.GetDirectoryName(filePath));
                    MessageBox.Show("Failed to forward the file!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            string text = message.GetTextData();

            foreach (Contact contact in contacts)
            {
                var (mode, seconds) = OwnBurnDefaults(Meta.Contacts.FindBurnDefaults(contact.User.URI, contact.User.Community));

                if (filePath != null)
                    Meta.Files.EnqueueUpload(filePath, contact.User.URI, contact.User.Community, mode, (uint)seconds);
                else
                    Meta.Messages.Compose(contact.User.URI, contact.User.Community, text, mode, (uint)seconds);
            }

            foreach (Room room in rooms)
            {
                var (mode, seconds) = OwnBurnDefaults(Meta.Messages.FindBurnDefaults(room.Name));

                if (filePath != null)
                    Meta.Files.EnqueueRoomUpload(filePath, room.Name, mode, (uint)seconds);
                else
                    Meta.Messages.ComposeRoom(room.Name, text, mode, (uint)seconds);
            }

            // Each upload took its own copy.
            if (filePath != null)
            {
                FileHelper.DeleteOrEnqueueForDeletion(Path.GetDirectoryName(filePath));
            }
        }

        /// <summary>
        /// Default mode asks the caller to use its own settings; a forwarded message does not burn.
        /// </summary>
        private static (MessageBurnMode mode, ulong seconds) OwnBurnDefaults((MessageBurnMode mode, ulong seconds) defaults)
        {
            return (defaults.mode == MessageBurnMode.Default) ? (MessageBurnMode.Off, 0UL) : defaults;
        }

        #endregion

        protected void ScrollToTop()
        {
            // An empty list has no item to scroll to, so both scroll methods do nothing.
            if (listView.Items.Count > 0)
            {
                listView.ScrollIntoView(listView.Items[0]);
            }
        }

        protected void ScrollToBottom()
        {
            if (listView.Items.Count > 0)
            {
                listView.ScrollIntoView(listView.Items[listView.Items.Count - 1]);
            }
        }
    }
}
