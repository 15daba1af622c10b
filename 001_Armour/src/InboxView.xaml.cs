/*
 * Backs the inbox list of one-to-one chats and group rooms, which is bound to a ChatListViewModel
 * from the view-model factory. Double-clicking a row opens the chat, or for a pending room
 * invitation asks the user to accept or decline first. The tools menu and the row context menu
 * mark chats read or unread, delete chats, remove a group or clear everything. These handlers
 * write through Meta.Core and Meta.Messages and then call Meta.Messages.RefreshUnreadCount, while
 * the list itself is rebuilt by the view model. Context-menu items are shown or hidden from the
 * selection when the menu opens, and each click handler checks the selection again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Armour.Core;
using Armour.Factories;
using Armour.MVVM.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Armour
{
    /// <summary>
    /// Interaction logic for InboxView.xaml
    /// </summary>
    public partial class InboxView : ArmourViewBase
    {
        // Inbox MVVM
        private ChatListViewModel viewModel;

        /// <summary>
        /// The view model comes from the IViewModelFactory registered in App.Self.Services.
        /// GetService returns null when no factory is registered, so the chained call would then
        /// throw here.
        /// </summary>
        public InboxView()
            : base()
        {
            InitializeComponent();

            // Refreshing occurs with ContentControl and MVVM bindings
            viewModel = App.Self.Services.GetService<IViewModelFactory>().CreateMessageListViewModel();
            // DataContext is assigned after InitializeComponent, so the XAML bindings (Chats and
            // the per-chat rows) resolve against this view model.
            DataContext = viewModel;
        }

        public override void Refresh()
        {
            base.Refresh();

            // The view model rebuilds the chat list and keeps its per-chat subscriptions.
            viewModel.Refresh();
        }

        /// <summary>
        /// Only a ListBoxItem that holds a ChatViewModel reacts. Rooms with a Room object go
        /// through the status checks below, and every other entry opens a one-to-one chat by number
        /// and community.
        /// </summary>
        private void MessageListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = e.Source as ListBoxItem;
            if (item != null)
            {
                var entry = item.Content as ChatViewModel;
                if (entry != null)
                {
                    if (entry.IsRoom && (entry.Room != null))
                    {
                        var findRoom = entry.Room;

                        // A room whose status is still Unknown opens nothing on double-click.
                        if (findRoom.Status == RoomStatus.Unknown)
                            return;
                        if ((findRoom.Status == RoomStatus.Deleted_Members_To_Be_Deleted) || (findRoom.Status == RoomStatus.Deleted_Members_Deleted))
                        {
                            // This catches the states of the database record being out of sync with the Openfire server
                            var openfireRoom = Meta.Core.Rooms.GetRoom(findRoom.Name);

                            // findRoom is replaced only when the server copy's status differs, so
                            // the No_Response check below uses the fresher status. entry.Room
                            // itself is left as it was.
                            if (openfireRoom.Status != findRoom.Status)
                                findRoom = openfireRoom;
                        }
                        // No_Response marks an invitation that has not been answered yet, so the
                        // user must accept or decline before the group chat can open.
                        if (findRoom.Status == RoomStatus.No_Response)
                        {
                            var dialog = new GroupInviteWindow(entry.Number, entry.Community, findRoom.Subject)
                            {
                                Owner = Window.GetWindow(this)
                            };
                            // ShowDialog returns bool?, and only an explicit true goes on. Closing
                            // the dialog any other way leaves the invitation untouched.
                            if (dialog.ShowDialog() == true)
                            {
                                // The connection is checked only after the user has chosen. When
                                // offline, the choice is dropped and a warning is shown instead.
                                if (Meta.Connect.IsXMPPConnected)
                                {
                                    switch (dialog.Selection)
                                    {
                                        // Accepting joins the room first and then opens its group
                                        // window by name.
                                        case GroupInviteWindow.Result.Accept:
                                            Meta.Messages.AcceptRoomInvitation(findRoom);

                                            Meta.Windows.OpenGroupChat(findRoom.Name);
                                            break;
                                        case GroupInviteWindow.Result.Decline:
                                            // Declining passes the inviter's number and community
                                            // from the list entry along with the room.
                                            Meta.Messages.DeclineRoomInvitation(findRoom, entry.Number, entry.Community);
                                            break;
                                    }

                                    // The list is refreshed and the unread count recomputed after
                                    // either choice, and also for any other Selection value that
                                    // matches no case.
                                    this.Refresh();

                                    Meta.Messages.RefreshUnreadCount();
                                }
                                else
                                    MessageBox.Show("You are not connected to the messaging server!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        else
                            Meta.Windows.OpenGroupChat(findRoom.Name);
                    }
                    else
                        Meta.Windows.OpenChat(entry.Number, entry.Community, ChatWindow.ChatLaunchAction.None);
                }
            }
        }

        /// <summary>
        /// Opens the button's own context menu on a normal click, anchored to the button. The
        /// opening handler is then called directly, so the enabled state is set for this opening as
        /// well.
        /// </summary>
        private void Tools_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.IsOpen = true;
                Tools_ContextMenuOpening(this, null);
            }
        }

        private void Tools_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Mark-all-read and clear-all are enabled together, and only when the view model holds
            // at least one chat.
            allReadMenu.IsEnabled = clearAllMenu.IsEnabled = viewModel.Chats.Count > 0;
        }

        /// <summary>
        /// Acts on every chat in the view model, not just the selected ones. Rooms are marked by
        /// room name, and user chats have only their Inbox-state messages marked. The unread count
        /// is recomputed once, after the loop.
        /// </summary>
        private void MarkAllAsRead_Click(object sender, RoutedEventArgs e)
        {
            foreach (var entry in viewModel.Chats)
            {
                if (entry.IsRoom)
                    Meta.Core.Rooms.MarkAllUnreadAsReadForRoom(entry.Room.Name);
                else
                    Meta.Core.Messages.MarkAllUnreadAsReadForState(new UserData(entry.Number, entry.Community), MessageState.Inbox);
            }

            // Refresh count
            Meta.Messages.RefreshUnreadCount();
        }

        private void ClearMessages_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Would you like to clear all your messages?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
            {
                // The window close is queued on the dispatcher, so it runs after this handler
                // returns. That is after RemoveAll and the unread recount below have already run.
                this.Dispatcher.InvokeAsync(() => Meta.Windows.CloseWindows(c => ((c is ChatWindow) || (c is GroupChatWindow))));

                Meta.Messages.RemoveAll();
                Meta.Messages.RefreshUnreadCount();
            }
        }

        private void MessageList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the menu from opening when nothing is selected. An
            // unanswered room invite below does the same.
            e.Handled = (messageList.SelectedItem == null);

            var isContact = false;
            var markRead = false;
            var markUnread = false;
            var removeRoom = false;
            // With one selection the items depend on that entry. With several selections both mark
            // items show, whatever the chats' state, while add-contact and remove-group stay
            // hidden. For example, two selected chats give markRead = markUnread = true, a visible
            // mark separator, and collapsed contact and group items.
            if (messageList.SelectedItems.Count > 0)
            {
                if (messageList.SelectedItems.Count == 1)
                {
                    var entry = (messageList.SelectedItems[0] as ChatViewModel);

                    if (entry != null)
                    {
                        if (entry.IsRoomInvite) // Prevent context menu displaying
                        {
                            e.Handled = true;
                            return;
                        }

                        // Not owner + this chat is a user chat with no corresponding contact - user can add as contact
                        isContact = ((!entry.IsRoom) && (entry.Contact == null));
                        // Mark as read
                        markRead = entry.ShowMarkAsRead;
                        // Mark as unread
                        markUnread = entry.ShowMarkAsUnread;
                        // Remove group
                        removeRoom = ((entry.IsRoom) && (entry.Room != null) && (entry.Room.Status != RoomStatus.No_Response));
                    }
                }
                else
                {
                    // Read state is not checked across a multiple selection. Each handler simply
                    // applies its action to all selected chats.
                    markRead = true;
                    markUnread = true;
                }
            }

            // Each separator follows its items: the contact separator copies the contact item, and
            // the mark separator shows when either mark item does.
            contactContext.Visibility = (isContact ? Visibility.Visible : Visibility.Collapsed);
            contactSeparator.Visibility = contactContext.Visibility;
            markReadContext.Visibility = (markRead ? Visibility.Visible : Visibility.Collapsed);
            markUnreadContext.Visibility = (markUnread ? Visibility.Visible : Visibility.Collapsed);
            markSeparator.Visibility = ((markRead || markUnread) ? Visibility.Visible : Visibility.Collapsed);
            removeGroupContext.Visibility = (removeRoom ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// The command parameter is a Tuple of number and community, and the command target is
        /// null.
        /// </summary>
        private void NewContact_Click(object sender, RoutedEventArgs e)
        {
            var msgChat = messageList.SelectedItem as ChatViewModel;
            if (msgChat != null)
                ArmourCommands.NewContact.Execute(new Tuple<string, string>(msgChat.Number, msgChat.Community), null);
        }

        /// <summary>
        /// Each selected ChatViewModel is marked read, using the same room/user split as
        /// MarkAllAsRead. Other items are skipped, and the count is refreshed once at the end.
        /// </summary>
        private void MarkRead_Click(object sender, RoutedEventArgs e)
        {
            if (messageList.SelectedItems.Count > 0)
            {
                foreach (var entry in messageList.SelectedItems)
                {
                    var msgChat = entry as ChatViewModel;
                    if (msgChat != null)
                    {
                        if (msgChat.IsRoom)
                            Meta.Core.Rooms.MarkAllUnreadAsReadForRoom(msgChat.Room.Name);
                        else
                            Meta.Core.Messages.MarkAllUnreadAsReadForState(new UserData(msgChat.Number, msgChat.Community), MessageState.Inbox);
                    }
                }

                // Refresh count
                Meta.Messages.RefreshUnreadCount();
            }
        }

        /// <summary>
        /// Only the last Inbox-state message, in the order the find call returns, is set unread and
        /// saved through Meta.Messages.Update. A chat with five inbox messages therefore ends with
        /// one unread. Chats with no inbox messages are left as they are.
        /// </summary>
        private void MarkUnread_Click(object sender, RoutedEventArgs e)
        {
            if (messageList.SelectedItems.Count > 0)
            {
                foreach (var entry in messageList.SelectedItems)
                {
                    var msgChat = entry as ChatViewModel;
                    if (msgChat != null)
                    {
                        if (msgChat.IsRoom)
                        {
                            var msgs = Meta.Core.Rooms.FindRoomMessages(msgChat.Room.Name).Where(m => m.State == MessageState.Inbox).ToList();
                            if (msgs.Count > 0)
                            {
                                // Get last message
                                var msg = msgs[msgs.Count - 1];
                                // Mark as unread
                                msg.IsRead = false;

                                // Update
                                Meta.Messages.Update(msg);
                            }
                        }
                        else
                        {
                            var msgs = Meta.Core.Messages.FindMessages(new UserData(msgChat.Number, msgChat.Community)).Where(m => m.State == MessageState.Inbox).ToList();
                            if (msgs.Count > 0)
                            {
                                // Get last message
                                var msg = msgs[msgs.Count - 1];
                                // Mark as unread
                                msg.IsRead = false;

                                // Update
                                Meta.Messages.Update(msg);
                            }
                        }
                    }
                }

                // Refresh count
                Meta.Messages.RefreshUnreadCount();
            }
        }

        /// <summary>
        /// One confirmation covers the whole selection, and its wording switches to plural when
        /// more than one chat is selected.
        /// </summary>
        private void DeleteChat_Click(object sender, RoutedEventArgs e)
        {
            if (messageList.SelectedItems.Count > 0)
            {
                var many = (messageList.SelectedItems.Count > 1);
                if (MessageBox.Show("Are you sure you want to delete " + (many ? "these chats" : "this chat") + "?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Copy/detach from UI
                    var entries = new List<ChatViewModel>();
                    // The selection is copied into a list first. The loop below removes chats,
                    // which can change messageList.SelectedItems while it would otherwise be
                    // enumerated.
                    foreach (var entry in messageList.SelectedItems)
                    {
                        var msgChat = entry as ChatViewModel;
                        if (msgChat != null)
                            entries.Add(msgChat);
                    }

                    // Open windows for each chat are closed before its records are removed. Group
                    // windows are matched by room name, and one-to-one windows by both user number
                    // and community.
                    foreach (var entry in entries)
                    {
                        if (entry.IsRoom)
                        {
                            Meta.Windows.CloseWindows(wnd =>
                            {
                                var groupView = wnd as GroupChatWindow;

                                return ((groupView != null) && (groupView.Room.Name == entry.Room.Name));
                            });

                            Meta.Messages.RemoveGroupChat(entry.Room.Name);
                        }
                        else
                        {
                            Meta.Windows.CloseWindows(wnd =>
                            {
                                var chatView = wnd as ChatWindow;

                                return ((chatView != null) && (chatView.User == entry.Number) && (chatView.Community == entry.Community));
                            });

                            Meta.Messages.RemoveChat(entry.Number, entry.Community);
                        }
                    }

                    // The unread count is recomputed once, after all deletions.
                    Meta.Messages.RefreshUnreadCount();
                }
            }
        }

        /// <summary>
        /// Needs exactly one selected room. A room that is missing or still an unanswered invite
        /// returns silently, which matches the rule that hides the menu item.
        /// </summary>
        private void RemoveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (messageList.SelectedItems.Count == 1)
            {
                var entry = messageList.SelectedItems[0] as ChatViewModel;
                if ((entry != null) && entry.IsRoom)
                {
                    if ((entry.Room == null) || (entry.Room.Status == RoomStatus.No_Response))
                        return;
                    if (MessageBox.Show("Are you sure you want to remove this group?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Matching group windows are closed as soon as the user confirms. This
                        // happens before the branches below, so they stay closed even if the
                        // sole-owner prompt is later declined.
                        Meta.Windows.CloseWindows(wnd =>
                        {
                            var groupView = wnd as GroupChatWindow;

                            return ((groupView != null) && (groupView.Room.Name == entry.Room.Name));
                        });

                        // The branches are checked in order: Unknown, then the deleted states,
                        // then not sole owner, then sole owner. Each of the first three removes
                        // the local chat history and group record.
                        if (entry.Room.Status == RoomStatus.Unknown)
                        {
                            // Not yet in Openfire - just remove record
                            Meta.Messages.RemoveGroupChat(entry.Room.Name);
                            Meta.Messages.RemoveGroup(entry.Room.Name);
                        }
                        else if ((entry.Room.Status == RoomStatus.Deleted_Members_Deleted) || (entry.Room.Status == RoomStatus.Deleted_Members_To_Be_Deleted) || (entry.Room.Status == RoomStatus.Deleted_Closed) || (entry.Room.Status == RoomStatus.Deleted_Unknown))
                        {
                            // A room already deleted on the server needs only its local records
                            // removed.
                            Meta.Messages.RemoveGroupChat(entry.Room.Name);
                            Meta.Messages.RemoveGroup(entry.Room.Name);
                        }
                        else if ((!entry.Room.IsOwner()) || (!entry.Room.HasSingleOwner()))
                        {
                            // This device isn't the only owner of the room
                            // OR this device isn't the owner at all
                            // Thus remove occupant from room and remove local record
                            Meta.Core.XMPP.LeaveRoom(entry.Room.Name);

                            Meta.Messages.RemoveGroupChat(entry.Room.Name);
                            Meta.Messages.RemoveGroup(entry.Room.Name);
                        }
                        else if (entry.Room.IsOwner()) // This device is the only owner of the room
                        {
                            // This user is the only owner of the room - they can't leave it without permanently destroying/closing the group
                            if (MessageBox.Show("You are the only owner of this group - you need to close the group before removing it.\nOnce closed, no further messages can be sent or received within this group - and this operation cannot be undone!\nAre you sure you want to do this?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                            {
                                // After the second confirmation, the local chat history is removed
                                // and the room is destroyed on the server by name.
                                Meta.Messages.RemoveGroupChat(entry.Room.Name);

                                Meta.Core.XMPP.DestroyRoom(entry.Room.Name); // This kicks out all connected occupants of the room AND removes room+members from Openfire database

                                Meta.Messages.RefreshUnreadCount();
                            }
                        }
                    }
                }
            }
        }
    }
}
