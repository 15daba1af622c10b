using System.Windows.Controls;

namespace Armour
{
    /// <summary>
    /// Base of the main window's views (contacts, recent calls, inbox). MainWindow calls OnInit
    /// once after the connection starts and Refresh on F5 and on the first connection.
    /// </summary>
    public class ArmourViewBase : UserControl
    {
        public ArmourViewBase()
            : base()
        {
        }

        /// <summary>
        /// Views override this to load their data; the base has nothing to load.
        /// </summary>
        public virtual void OnInit()
        {
        }

        /// <summary>
        /// Views override this to reload what they show; the base shows nothing of its own.
        /// </summary>
        public virtual void Refresh()
        {
        }
    }
}
