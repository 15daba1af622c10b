/*
 * Shows attachments bound to the observable Items list and raises Changed on every add, remove or
 * clear of it. Removing one item or clearing the tray hands only non-external files to
 * FileHelper.DeleteOrEnqueueForDeletion. A button opens a context menu whose three exclusive
 * options set ImageSetup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Armour
{
    public partial class AttachmentTray : UserControl
    {
        public bool HasItems => Items.Count > 0;
        public ObservableCollection<AttachmentItem> Items = new();
        public ImageHandlingStrategy ImageSetup { get; private set; }

        public event Action Changed;

        public AttachmentTray()
        {
            InitializeComponent();

            // Forwards every collection change to Changed, including the single Reset that
            // Items.Clear raises.
            Items.CollectionChanged += Items_CollectionChanged;
            tray.ItemsSource = Items;
        }

        public void Clear()
        {
            // Files are handed off before Items.Clear empties the list. External files and audio
            // notes are left alone because both are built with IsExternal set.
            foreach (var item in Items)
            {
                if (!item.IsExternal)
                    FileHelper.DeleteOrEnqueueForDeletion(item.FilePath);
            }

            Items.Clear();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Changed?.Invoke();
        }

        void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The clicked menu item's Tag carries the attachment it belongs to, and clicks from
            // any other source are ignored.
            if (e.OriginalSource is MenuItem menu && menu.Tag is AttachmentItem item)
            {
                Items.Remove(item);

                if (!item.IsExternal)
                    FileHelper.DeleteOrEnqueueForDeletion(item.FilePath);
            }
        }

        void Options_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Anchors the menu to the clicked button before opening it, since a left click
                // does not open a WPF context menu by itself.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }

        void SendAsIs_Click(object sender, RoutedEventArgs e)
        {
            // Each option handler unchecks the other two menu options, so only one image strategy
            // appears selected.
            menuOptionResize.IsChecked = false;
            menuOptionCompress.IsChecked = false;
            ImageSetup = ImageHandlingStrategy.AsIs;
        }

        void SendResized_Click(object sender, RoutedEventArgs e)
        {
            menuOptionAsIs.IsChecked = false;
            menuOptionCompress.IsChecked = false;
            ImageSetup = ImageHandlingStrategy.Downscale;
        }

        void SendCompressed_Click(object sender, RoutedEventArgs e)
        {
            menuOptionAsIs.IsChecked = false;
            menuOptionResize.IsChecked = false;
            ImageSetup = ImageHandlingStrategy.Compress;
        }

        void Clear_Click(object sender, RoutedEventArgs e) => Clear();

        /// <summary>
        /// Built only through the three factories below, since the constructor is private.
        /// IsExternal decides whether the tray may pass the file on for deletion.
        /// </summary>
        public class AttachmentItem
        {
            public string Caption { get; }
            public string Tooltip { get; }
            public bool IsExternal { get; } = true;
            public bool IsAudioNote { get; }
            public string FilePath { get; }

            private AttachmentItem(
                string caption, 
                string tooltip, 
                bool isExternal, 
                bool isAudioNote,
                string filePath)
            {
                Caption = caption;
                Tooltip = tooltip;
                IsExternal = isExternal;
                IsAudioNote = isAudioNote;
                FilePath = filePath;
            }

            public static AttachmentItem FromExternalFile(string filePath)
            {
                var caption = Path.GetFileName(filePath);
                var tooltip = filePath;

                return new AttachmentItem(caption, tooltip, true, false, filePath);
            }

            public static AttachmentItem FromLocalFile(string filePath, bool includeExtension = true)
            {
                // For example, a path ending in photo.jpg gives the caption photo.jpg, or photo
                // when includeExtension is false. Local items get no tooltip.
                var caption = includeExtension
                    ? Path.GetFileName(filePath)
                    : Path.GetFileNameWithoutExtension(filePath);

                return new AttachmentItem(caption, null, false, false, filePath);
            }

            public static AttachmentItem FromAudioNote(string filePath)
            {
                var caption = "Audio Note";

                return new AttachmentItem(caption, null, true, true, filePath);
            }
        }
    }
}
