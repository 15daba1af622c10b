using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Win32;
using Armour.Core;
using MediaState = Armour.Core.MediaState;

namespace Armour
{
    /// <summary>
    /// Shows one message inside a chat bubble and carries out the bubble's menu actions for it. A
    /// viewer with no markup of its own shows the message text with its links, or the attachment's
    /// name and transfer state. Init must run once MessageData is set.
    /// </summary>
    public class ArmourMessageViewerBase : UserControl
    {
        public MessageBase MessageData { get; set; }

        /// <summary>
        /// Set while the viewer listens to the progress of its attachment's transfer.
        /// </summary>
        private string transferID;
        private TextBlock transferText;

        protected virtual bool CanCopy => true;

        protected virtual bool CanSave => true;

        protected virtual bool CanResend => true;

        protected virtual bool CanForward => true;

        protected virtual bool CanDelete => true;

        private bool HasFile => !string.IsNullOrEmpty(MessageData?.RelativeFile);

        private bool IsTransferring => HasFile && (MessageData.MediaState == MediaState.Pending || MessageData.MediaState == MediaState.Waiting);

        /// <summary>
        /// Text only, and only while the clipboard setting allows it.
        /// </summary>
        public bool AllowCopy => CanCopy && MessageData != null && !HasFile && Meta.Settings.HasClipboardAccess && !string.IsNullOrEmpty(MessageData.GetTextData());

        public bool AllowSave => CanSave && HasFile && MessageData.MediaState == MediaState.Done;

        /// <summary>
        /// An own text message that failed is sent again; a received attachment whose download
        /// failed is downloaded again.
        /// </summary>
        public bool AllowResend => CanResend && MessageData != null &&
            (MessageData.IsFromMe
                ? (MessageData.State == MessageState.Failed && !HasFile)
                : (HasFile && MessageData.MediaState == MediaState.DownloadFailed));

        /// <summary>
        /// Messages that burn are never forwarded, nor attachments that are not complete.
        /// </summary>
        public bool AllowForward => CanForward && MessageData != null &&
            MessageData.State != MessageState.Failed && MessageData.State != MessageState.Sending &&
            MessageData.BurnMode == MessageBurnMode.Off &&
            (!HasFile || MessageData.MediaState == MediaState.Done);

        public bool AllowDelete => CanDelete && MessageData != null;

        /// <summary>
        /// Only own group messages that were sent have recipients to report on.
        /// </summary>
        public bool AllowDeliveryReport => MessageData is RoomMessage message && message.IsFromMe && !message.IsEvent && message.State == MessageState.Sent;

        /// <summary>
        /// Builds the content unless the markup already set one, and follows the viewer's layout
        /// while it is loaded.
        /// </summary>
        public virtual void Init()
        {
            if (Content == null)
            {
                Content = BuildContent();
            }

            Loaded += Viewer_Loaded;
            Unloaded += Viewer_Unloaded;
        }

        public void Copy()
        {
            Clipboard.SetText(MessageData.GetTextData());
        }

        public void Save()
        {
            var dialog = new SaveFileDialog
            {
                Title = "Save attachment",
                FileName = Path.GetFileName(MessageData.RelativeFile)
            };

            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                if (!DecryptAttachment(MessageData, dialog.FileName))
                {
                    MessageBox.Show("Failed to save the file!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        public void Resend()
        {
            if (MessageData.IsFromMe)
            {
                Meta.Messages.Resend(MessageData);
            }
            else if (MessageData is RoomMessage message)
            {
                // FileManager.RedownloadFile looks up direct messages only, so a room attachment is
                // started again from its stored file record the same way.
                Core.File file = Meta.Core.Rooms.FindRoomFile(message.ID);
                if (file != null)
                {
                    message.MediaState = MediaState.Waiting;
                    Meta.Messages.Update(message);
                    Meta.Files.StartRoomFileDownload(message.UID, message.RoomName, file.URI, message.User.Community);
                }
            }
            else
            {
                Meta.Files.RedownloadFile(MessageData.UID);
            }
        }

        public void Forward()
        {
            (Window.GetWindow(this) as ArmourChatWindowBase)?.BeginForward(MessageData);
        }

        public void Delete()
        {
            DeleteMessage(MessageData);
        }

        public void ShowDeliveryReport()
        {
            if (MessageData is RoomMessage message)
            {
                var window = new GroupDeliveryWindow(message)
                {
                    Owner = Window.GetWindow(this)
                };
                window.ShowDialog();
            }
        }

        /// <summary>
        /// After a confirmation, cancels a transfer still running and marks the message Deleted, the
        /// state FileManager leaves alone. The chat window drops it when told of the update.
        /// </summary>
        public static void DeleteMessage(MessageBase message)
        {
            if (message == null)
            {
                return;
            }

            if (MessageBox.Show("Are you sure you want to delete this message?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (!string.IsNullOrEmpty(message.RelativeFile) && (message.MediaState == MediaState.Pending || message.MediaState == MediaState.Waiting))
                {
                    if (message.IsFromMe)
                        Meta.Files.CancelUpload(message.UID);
                    else
                        Meta.Files.CancelDownload(message.UID);
                }

                message.State = MessageState.Deleted;
                Meta.Messages.UpdateEx(message);
            }
        }

        /// <summary>
        /// Writes the plain contents of the message's stored attachment, Files\&lt;uid&gt;.enc, to the
        /// given path. False when there is no file record or it cannot be decrypted.
        /// </summary>
        public static bool DecryptAttachment(MessageBase message, string outputPath)
        {
            Core.File file = (message is RoomMessage) ? Meta.Core.Rooms.FindRoomFile(message.ID) : Meta.Core.Messages.FindFile(message.ID);
            if (file == null)
            {
                return false;
            }

            return Meta.Core.XMPP.DecryptFile(Path.Combine(Meta.AppFolderFiles, message.UID + ".enc"), outputPath, file.Crypto);
        }

        /// <summary>
        /// Called on every layout pass while loaded. A message still waiting for its read
        /// notification asks the window to check whether it is visible.
        /// </summary>
        protected virtual void SignalLayout(ArmourChatWindowBase window)
        {
            if (MessageData != null && MessageData.NeedsDisplayNotification)
            {
                window.SignalMessageLayout(this);
            }
        }

        private FrameworkElement BuildContent()
        {
            var panel = new StackPanel();

            // Group chats name the sender of every received message.
            if (MessageData is RoomMessage && !MessageData.IsFromMe)
            {
                panel.Children.Add(new TextBlock { Text = Meta.Lookup.Resolve(MessageData.User), FontWeight = FontWeights.Bold });
            }

            if (HasFile)
            {
                panel.Children.Add(new TextBlock { Text = $"{ArmourStrings.Attachment}: {MessageData.RelativeFile}", TextWrapping = TextWrapping.Wrap });

                string caption = MessageData.GetTextData();
                if (!string.IsNullOrWhiteSpace(caption))
                {
                    panel.Children.Add(CreateText(caption));
                }

                transferText = new TextBlock { Text = DescribeMediaState() };
                panel.Children.Add(transferText);
            }
            else
            {
                panel.Children.Add(CreateText(MessageData.GetTextData()));
            }

            panel.Children.Add(new TextBlock { Text = DescribeMessage(), FontSize = 10, Foreground = Brushes.Gray });

            return panel;
        }

        private TextBlock CreateText(string text)
        {
            var block = new TextBlock { TextWrapping = TextWrapping.Wrap };
            DocumentHelper.ParseHyperlinks(block, text);
            block.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(Link_RequestNavigate));
            return block;
        }

        private string DescribeMessage()
        {
            var parts = new List<string> { DateTimeHelper.GetPrettyTimestamp(MessageData.Timestamp) };

            if (MessageData.IsFromMe)
            {
                parts.Add(MessageData.State.ToString());
            }

            if (MessageData.BurnMode != MessageBurnMode.Off)
            {
                parts.Add("Burns " + MessageData.BurnMode.ToDescriptionLC());
            }

            return string.Join(" - ", parts);
        }

        private string DescribeMediaState()
        {
            switch (MessageData.MediaState)
            {
                case MediaState.Pending: return MessageData.IsFromMe ? "Uploading" : "Waiting";
                case MediaState.Waiting: return "Downloading";
                case MediaState.Failed: return "Upload failed";
                case MediaState.DownloadFailed: return "Download failed";
            }

            return string.Empty;
        }

        /// <summary>
        /// Armour links are handled by the app itself; any other link opens in its default
        /// program.
        /// </summary>
        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;

            if (e.Uri.IsAbsoluteUri && (e.Uri.Scheme == Meta.AppScheme))
            {
                DeepLinkHelper.Execute(e.Uri, Window.GetWindow(this));
            }
            else
            {
                try
                {
                    Process.Start(e.Uri.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    Meta.Log("Failed to open link: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Transfers are followed by the message's current UID, the one FileManager reports
        /// progress under once an upload has been given its final UID.
        /// </summary>
        private void Viewer_Loaded(object sender, RoutedEventArgs e)
        {
            LayoutUpdated += Viewer_LayoutUpdated;

            if (IsTransferring && transferID == null)
            {
                transferID = MessageData.UID;

                if (MessageData.IsFromMe)
                    Meta.Files.SubscribeToUploadProgressNotifications(transferID, Transfer_Progress);
                else
                    Meta.Files.SubscribeToDownloadProgressNotifications(transferID, Transfer_Progress);
            }
        }

        private void Viewer_Unloaded(object sender, RoutedEventArgs e)
        {
            LayoutUpdated -= Viewer_LayoutUpdated;

            if (transferID != null)
            {
                if (MessageData.IsFromMe)
                    Meta.Files.UnsubscribeFromUploadProgressNotifications(transferID, Transfer_Progress);
                else
                    Meta.Files.UnsubscribeFromDownloadProgressNotifications(transferID, Transfer_Progress);

                transferID = null;
            }
        }

        private void Viewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (Window.GetWindow(this) is ArmourChatWindowBase window)
            {
                SignalLayout(window);
            }
        }

        /// <summary>
        /// FileManager calls this on the UI thread.
        /// </summary>
        private void Transfer_Progress(int current, int total)
        {
            if (transferText != null && total > 0)
            {
                transferText.Text = $"{(MessageData.IsFromMe ? "Uploading" : "Downloading")} {current * 100L / total}%";
            }
        }
    }
}
