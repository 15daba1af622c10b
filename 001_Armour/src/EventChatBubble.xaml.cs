using System.Windows.Controls;

namespace Armour
{
    public partial class EventChatBubble : UserControl
    {
        /// <summary>
        /// Event bubbles declare no context menu, so they offer no message actions.
        /// </summary>
        public EventChatBubble()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the given viewer, a RoomEventViewer, as the bubble's content.
        /// </summary>
        public EventChatBubble(ArmourMessageViewerBase viewer) : this()
        {
            content.Content = viewer;
        }
    }
}
