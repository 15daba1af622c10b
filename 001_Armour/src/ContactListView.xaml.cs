using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Armour.Core;
using Armour.Factories;
using Armour.MVVM.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace Armour
{
    /// <summary>
    /// Interaction logic for ContactListView.xaml
    /// </summary>
    public partial class ContactListView : ArmourViewBase
    {
        // Contact list MVVM
        private ContactListViewModel viewModel;

        public ContactListView()
            : base()
        {
            InitializeComponent();

            // Refreshing occurs with ContentControl and MVVM bindings
            viewModel = App.Self.Services.GetService<IViewModelFactory>().CreateContactListViewModel();
            DataContext = viewModel;

            Meta.Contacts.ContactsChanged += ContactsChanged;
        }

        public override void OnInit()
        {
            base.OnInit();
            // The rest is all done within contact list viewmodel
        }

        public override void Refresh()
        {
            base.Refresh();

            // Setting the search text makes the view model rebuild the list for the current
            // search.
            viewModel.SearchText = viewModel.SearchText;
        }

        // Export/Clear
        private void Tools_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.IsOpen = true;
                // Opening the menu from code does not raise ContextMenuOpening, so the enable
                // check is run by hand; it is also wired in XAML for right-clicks.
                Tools_ContextMenuOpening(this, null);
            }
        }

        private void Tools_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Uses the filtered count, so with a search that matches nothing both export and clear
            // are disabled even though contacts exist.
            exportMenu.IsEnabled = clearAllMenu.IsEnabled = viewModel.FilteredContacts.Count > 0;
        }
        
        private void ContactsChanged()
        {
            Refresh();
        }

        private void ClearAllContacts_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("This operation will remove ALL existing contacts!\nAre you sure?", Meta.AppName, MessageBoxButton.YesNo, MessageBoxImage.Hand) == System.Windows.MessageBoxResult.Yes)
            {
                Meta.Contacts.RemoveAll();
                // Tells the view models the list changed, since RemoveAll alone gives no
                // per-contact notice here.
                WeakReferenceMessenger.Default.Send(new Armour.Messaging.ContactDeletedMessage());
            }
        }

        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroll = sender as ScrollViewer;

            // NOTE  Mouse wheel resolution is 120 units per notch - http://stackoverflow.com/questions/5968104/whats-the-smallest-resolution-of-the-mouse-wheel-in-dot-net
            var offset = (e.Delta > 0 ? -30 : 30);
            // Scroll vertically
            scroll.ScrollToVerticalOffset(scroll.VerticalOffset + offset);
            // Prevent lowel-level events being raised (Type::MouseWheelEvent] instead use delegate events against the ScrollViewer in the Page or Window
            e.Handled = true;
        }
    }
}
