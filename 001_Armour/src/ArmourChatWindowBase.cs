using System;
using System.Windows;
using System.Windows.Controls;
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
