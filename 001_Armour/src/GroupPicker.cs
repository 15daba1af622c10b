/*
 * Lists group rooms from Meta.Core.Rooms for multi-selection and returns the chosen Room objects.
 * Load fills the bound Groups collection, optionally skipping rooms by status. The list's
 * selection drives HasSelection and SelectedItemsCount, which are re-announced on each selection
 * change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Armour.Core;

namespace Armour
{
    public partial class GroupPicker : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// If groupList is not yet created, the lifted comparison yields false and the count falls
        /// back to 0.
        /// </summary>
        public bool HasSelection => groupList?.SelectedItems.Count > 0;
        public int SelectedItemsCount => groupList?.SelectedItems.Count ?? 0;

        public ObservableCollection<GroupPreview> Groups { get; set; } = new ObservableCollection<GroupPreview>();

        public event PropertyChangedEventHandler PropertyChanged;

        public GroupPicker()
        {
            InitializeComponent();
            DataContext = this;
        }

        public List<Room> GetSelection()
        {
            var list = new List<Room>();

            // Only GroupPreview entries are collected, in the list's SelectedItems order.
            foreach (var g in groupList.SelectedItems)
            {
                if (g is GroupPreview preview)
                    list.Add(preview.Room);
            }

            return list;
        }

        public void Load(
            bool excludeUnavailable = true,
            bool excludeDrafts = true)
        {
            // Rooms are appended to whatever Groups already holds.
            foreach (var room in Meta.Core.Rooms.GetRooms())
            {
                // Unavailable, Inactive, Unsubscribed and ManuallyRemoved rooms are dropped when
                // excludeUnavailable is set. Drafts are dropped separately by excludeDrafts.
                if (excludeUnavailable && 
                    (room.Status == RoomStatus.Unavailable || 
                    room.Status == RoomStatus.Inactive || 
                    room.Status == RoomStatus.Unsubscribed ||
                    room.Status == RoomStatus.ManuallyRemoved))
                {
                    continue;
                }

                if (excludeDrafts && room.Status == RoomStatus.Draft)
                    continue;

                Groups.Add(new GroupPreview(room));
            }
        }

        private void List_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasSelection)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItemsCount)));
        }

        private void SelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            groupList.SelectAll();
        }

        public class GroupPreview
        {
            public Room Room { get; private set; }
            public string Name { get; private set; }
            public bool IsChecked { get; set; }

            public GroupPreview(Room source)
            {
                Room = source;
                // A null room, or a room without a Subject, is shown as Group chat.
                Name = source?.Subject ?? "Group chat";
            }
        }
    }
}
