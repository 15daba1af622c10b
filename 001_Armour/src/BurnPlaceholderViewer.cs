using System.Windows;
using System.Windows.Controls;

namespace Armour
{
    /// <summary>
    /// Stands in for a received message that burns after reading and whose burn is not scheduled
    /// yet: its contents stay hidden until the placeholder is seen in the active chat window,
    /// which then shows the message in its place. Nothing of the message can be copied, saved,
    /// resent or forwarded meanwhile.
    /// </summary>
    public class BurnPlaceholderViewer : ArmourMessageViewerBase
    {
        protected override bool CanCopy => false;

        protected override bool CanSave => false;

        protected override bool CanResend => false;

        protected override bool CanForward => false;

        public BurnPlaceholderViewer()
        {
            Content = new TextBlock { Text = ArmourStrings.TimeSensitive, TextWrapping = TextWrapping.Wrap, FontStyle = FontStyles.Italic };
        }

        protected override void SignalLayout(ArmourChatWindowBase window)
        {
            window.SignalPlaceholder(this);
        }
    }
}
