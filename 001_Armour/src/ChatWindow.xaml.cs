using System.ComponentModel;
using System.Windows;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// The chat with one user: the messages, oldest at the top, and the composer that sends text,
    /// attachments and audio notes with the chosen burn options.
    /// </summary>
    public partial class ChatWindow : ArmourChatWindowBase
    {
        /// <summary>
        /// What the window does as soon as it opens, or when it is brought forward for it.
        /// </summary>
        public enum ChatLaunchAction
        {
            None,
            RecordVoicemail
        }

        public string User { get; private set; }

        public string Community { get; private set; }

        /// <summary>
        /// FileManager raises incoming files of a chat under "user_community".
        /// </summary>
        private string ConversationID => User + "_" + Community;

        public ChatWindow(string user, string community, ChatLaunchAction action)
        {
            InitializeComponent();

            User = user;
            Community = community;
            Title = Meta.Lookup.Resolve(new UserData(user, community));

            Init(messageList, messageBox);
            InitComposer(burnOptions, burnButton, attachments, audioNote);
            InitForwarding(forwardPanel, forwardContacts, forwardGroups);

            // Only a saved contact can keep burn defaults.
            var (mode, seconds) = Meta.Contacts.FindBurnDefaults(user, community);
            ApplyBurnDefaults(mode, seconds);
            burnOptions.Persistence = Meta.Contacts.HasContact(user, community)
                ? BurnOptionsPicker.PersistenceType.Contact
                : BurnOptionsPicker.PersistenceType.None;

            videoSetupButton.Visibility = Meta.Settings.HasVideoCalls ? Visibility.Visible : Visibility.Collapsed;

            ShowMessages(Meta.Core.Messages.FindMessages(new UserData(user, community)));

            // Paired with the unsubscribes in OnClosing, so a closed window is not kept alive.
            Meta.Messages.SubscribeToSingleMessageUpdateNotifications(user, community, Messages_MessageUpdated);
            Meta.Files.SubscribeToIncomingFileNotifications(ConversationID, Files_IncomingFile);
            Meta.Presence.SubscribeToPresenceNotifications(user, community, Presence_Changed);
            presenceText.Text = Meta.Presence.GetStatusText(user, community);

            ApplyLaunchAction(action);
        }

        /// <summary>
        /// RecordVoicemail starts an audio note; None does nothing.
        /// </summary>
        public void ApplyLaunchAction(ChatLaunchAction action)
        {
            if (action == ChatLaunchAction.RecordVoicemail)
            {
                StartAudioNote();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            Meta.Messages.UnsubscribeFromSingleMessageUpdateNotifications(User, Community, Messages_MessageUpdated);
            Meta.Files.UnsubscribeFromIncomingFileNotifications(ConversationID, Files_IncomingFile);
            Meta.Presence.UnsubscribeFromPresenceNotifications(User, Community, Presence_Changed);
        }

        protected override void RefreshMessageInPlace(MessageBase msg)
        {
            RevealMessage(Meta.Core.Messages.FindMessage(msg.UID) ?? msg);
        }

        protected override void SendText(string text, MessageBurnMode burnMode, uint burnTime)
        {
            Meta.Messages.Compose(User, Community, text, burnMode, burnTime);
        }

        protected override void SendFile(string filePath, MessageBurnMode burnMode, uint burnTime, ImageHandlingStrategy imageSetup)
        {
            Meta.Files.EnqueueUpload(filePath, User, Community, burnMode, burnTime, null, imageSetup);
        }

        protected override void RememberBurnOptions(MessageBurnMode burnMode, uint burnTime)
        {
            Contact contact = Meta.Core.Contacts.GetContact(new UserData(User, Community));
            if (contact != null)
            {
                contact.DefaultMessageBurnMode = burnMode;
                contact.DefaultMessageBurnTime = burnTime;
                Meta.Contacts.Update(contact);
            }
        }

        private void Messages_MessageUpdated(Message message)
        {
            Dispatcher.InvokeAsync(() => ShowMessage(message));
        }

        private void Files_IncomingFile(string id)
        {
            ShowMessage(Meta.Core.Messages.FindMessage(id));
        }

        private void Presence_Changed(bool isOnline)
        {
            presenceText.Text = Meta.Presence.GetStatusText(User, Community);
        }

        /// <summary>
        /// The camera is switched for the call in progress; without one the setup does nothing.
        /// </summary>
        private void VideoSetup_Click(object sender, RoutedEventArgs e)
        {
            var window = new VideoSetupWindow
            {
                Owner = this
            };
            window.ShowDialog();
        }
    }
}
