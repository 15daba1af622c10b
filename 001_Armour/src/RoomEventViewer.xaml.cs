/*
 * Shows a room event as preview text and turns off resend, forward and delete for it through the
 * base viewer's capability overrides.
 */
using System.Windows.Controls;
using Armour.Core;

namespace Armour
{
    public partial class RoomEventViewer : ArmourMessageViewerBase
    {
        protected override bool CanResend
        {
            get => false;
        }

        protected override bool CanForward
        {
            get => false;
        }

        protected override bool CanDelete
        {
            get => false;
        }

        public RoomEventViewer()
        {
            InitializeComponent();
        }

        public override void Init()
        {
            base.Init();

            // A MessageData that isn't a RoomMessage reaches the helper as null.
            text.Text = MessageHelper.GetEventPreviewText(MessageData as RoomMessage);
        }
    }
}
