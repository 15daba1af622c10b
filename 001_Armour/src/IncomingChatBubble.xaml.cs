/*
 * Wraps a message viewer in an incoming-message bubble and offers a context menu whose items pass
 * through to that viewer. The viewer's Allow flags decide which items are visible, and this is
 * worked out again each time the menu opens. Delete also works for a bubble that has no viewer.
 */
using System.Windows;
using System.Windows.Controls;
using Armour.Core;

namespace Armour
{
    public partial class IncomingChatBubble : UserControl
    {
        /// <summary>
        /// Null when nothing has been placed in the content control or the content is not an
        /// ArmourMessageViewerBase; the click handlers then do nothing, except Delete.
        /// </summary>
        public ArmourMessageViewerBase Viewer => content?.Content as ArmourMessageViewerBase;

        public IncomingChatBubble()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the given viewer as the bubble's content.
        /// </summary>
        public IncomingChatBubble(ArmourMessageViewerBase viewer) : this()
        {
            content.Content = viewer;
        }

        private void Bubble_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool allowCopy = false;
            bool allowSave = false;
            bool allowResend = false;
            bool allowForward = false;
            // Delete is the only item shown by default, so a bubble with no viewer, or an event
            // raised by another sender, still offers it.
            bool allowDelete = true;

            if (sender == this)
            {
                ArmourMessageViewerBase viewer = Viewer;
                if (viewer != null)
                {
                    allowCopy = viewer.AllowCopy;
                    allowSave = viewer.AllowSave;
                    allowResend = viewer.AllowResend;
                    allowForward = viewer.AllowForward;
                    allowDelete = viewer.AllowDelete;
                }
            }

            copyMenuItem.Visibility = allowCopy ? Visibility.Visible : Visibility.Collapsed;
            saveMenuItem.Visibility = allowSave ? Visibility.Visible : Visibility.Collapsed;
            resendMenuItem.Visibility = allowResend ? Visibility.Visible : Visibility.Collapsed;
            forwardMenuItem.Visibility = allowForward ? Visibility.Visible : Visibility.Collapsed;
            deleteMenuItem.Visibility = allowDelete ? Visibility.Visible : Visibility.Collapsed;

            // With every item collapsed the menu would open empty, so handling the event stops it
            // from opening.
            if (!allowCopy && !allowSave && !allowResend && !allowForward && !allowDelete)
            {
                e.Handled = true;
            }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Viewer?.Copy();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Viewer?.Save();
        }

        private void Resend_Click(object sender, RoutedEventArgs e)
        {
            Viewer?.Resend();
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            Viewer?.Forward();
        }

        /// <summary>
        /// A bubble without a viewer deletes the message it shows, which is its data context.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (Viewer != null)
                Viewer.Delete();
            else
                ArmourMessageViewerBase.DeleteMessage(DataContext as MessageBase);
        }
    }
}
