/*
 * Shows the call history as a list bound to Log, which is reloaded in full from
 * Meta.Core.CallLog.GetCalls on each Refresh. Refresh runs on init, when the call list changes,
 * when name lookup updates, and after this view's own edits. Because Log raises no change
 * notification, Refresh clears DataContext and sets it back to this so the bindings pick up the
 * new list. Edits through the menus close any open call-detail windows for the affected calls and
 * recompute the missed-call count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Interaction logic for RecentCallsView.xaml
    /// </summary>
    public partial class RecentCallsView : ArmourViewBase
    {
        /// <summary>
        /// Replaced with a new list on every Refresh and read by the XAML bindings through
        /// DataContext.
        /// </summary>
        public List<CallInfo> Log { get; set; }

        public RecentCallsView()
            : base()
        {
            InitializeComponent();

            // Both subscriptions only trigger Refresh: one when calls are added or removed, the
            // other when resolved names change.
            Meta.Calls.CallListChanged += CallListChanged;
            Meta.Lookup.Updated += Lookup_Updated;
        }

        public override void OnInit()
        {
            base.OnInit();

            this.Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            this.Log = Meta.Core.CallLog.GetCalls();

            // The list is collapsed when the log holds no calls.
            callList.Visibility = (this.Log.Count > 0 ? Visibility.Visible : Visibility.Collapsed);

            // Assigning the same object to DataContext would not re-evaluate the bindings, so it
            // is cleared first.
            if (this.DataContext != null)
                this.DataContext = null;
            this.DataContext = this;
        }

        /// <summary>
        /// Calls are marked checked first, so the missed-call recount and the reloaded list both
        /// see the new state.
        /// </summary>
        public void MarkAllAsSeen()
        {
            Meta.Core.CallLog.MarkAllCallsAsChecked();
            Meta.Calls.RefreshMissedCount();
            Refresh();
        }

        private void CallListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = e.Source as ListBoxItem;
            if (item != null)
            {
                // The call is opened by its ID, not by the CallInfo instance.
                var entry = item.Content as CallInfo;
                if (entry != null)
                    Meta.Windows.OpenCall(entry.ID);
            }
        }

        /// <summary>
        /// A row shows the caller's name, the kind of call, its time and its duration.
        /// </summary>
        private void CallText_Loaded(object sender, RoutedEventArgs e)
        {
            // The text is written once, when the TextBlock loads, from the CallInfo it is bound
            // to. The duration in seconds is formatted as h:mm:ss, with the colons escaped as
            // custom TimeSpan formats require, so 125 seconds shows as 0:02:05.
            var text = sender as TextBlock;
            var call = text?.DataContext as CallInfo;
            if (call != null)
                text.Text = $"{Meta.Lookup.Resolve(call.User)}\n{CallHelper.Describe(call)}, {DateTimeHelper.GetPrettyTimestamp(call.Timestamp)}, {TimeSpan.FromSeconds(call.Duration):h\\:mm\\:ss}";
        }

        /// <summary>
        /// Unlike the inbox, no enable logic runs, because clear-history is always available.
        /// </summary>
        private void Tools_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.IsOpen = true;
            }
        }

        private void CallListChanged()
        {
            this.Refresh();
        }

        private void Lookup_Updated()
        {
            this.Refresh();
        }

        private void ClearHistory_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Would you like to clear your call history?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
            {
                // Closing the call windows is queued on the dispatcher and so runs after the
                // history is removed and the view refreshed.
                this.Dispatcher.InvokeAsync(() => Meta.Windows.CloseWindows(c => c is CallInfoWindow));

                Meta.Core.CallLog.RemoveAllCalls();
                Meta.Calls.RefreshMissedCount();
                this.Refresh();
            }
        }

        private void CallList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = (callList.SelectedItem == null);

            var isContact = false;
            // The condition comes down to exactly one selected call. Add-contact shows only when
            // no contact already has that caller's URI and community.
            if ((callList.SelectedItems.Count > 0) && (callList.SelectedItems.Count == 1))
            {
                var callinfo = callList.SelectedItem as CallInfo;
                if (callinfo != null)
                    isContact = !Meta.Contacts.HasContact(callinfo.User.URI, callinfo.User.Community);
            }

            contactContext.Visibility = (isContact ? Visibility.Visible : Visibility.Collapsed);
            contactSeparator.Visibility = contactContext.Visibility;
        }

        private void NewContact_Click(object sender, RoutedEventArgs e)
        {
            var call = callList.SelectedItem as CallInfo;
            if (call != null)
                ArmourCommands.NewContact.Execute(new Tuple<string, string>(call.User.URI, call.User.Community), null);
        }

        private void DeleteRecord_Click(object sender, RoutedEventArgs e)
        {
            if (callList.SelectedItems.Count > 0)
            {
                var many = (callList.SelectedItems.Count > 1);
                if (MessageBox.Show("Are you sure you want to delete " + (many ? "these calls" : "this call") + "?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    foreach (var entry in callList.SelectedItems)
                    {
                        var call = entry as CallInfo;
                        if (call != null)
                        {
                            // A call's detail window is closed only when the log reports that the
                            // call was removed. Windows are matched by call ID, and windows with
                            // no Call do not match.
                            if (Meta.Core.CallLog.Remove(call))
                                Meta.Windows.CloseWindows(wnd =>
                                {
                                    var callView = wnd as CallInfoWindow;

                                    return (callView != null) && (callView.Call?.ID == call.ID);
                                });
                        }
                    }

                    // The missed count and the list are updated once, after every selected call
                    // has been handled.
                    Meta.Calls.RefreshMissedCount();
                    this.Refresh();
                }
            }
        }
    }
}
