using System;
using System.Drawing;
using System.Windows.Forms;

namespace Armour
{
    /// <summary>
    /// Owns the notification area icon and its menu. Clicks are passed on as events; the main
    /// window decides what they do.
    /// </summary>
    public class TrayManager
    {
        /// <summary>
        /// The menu items of the tray icon.
        /// </summary>
        public enum TrayMenuResult
        {
            App,
            Keypad,
            NewChat,
            Exit
        }

        public event Action TrayIconClick;
        public event Action TrayIconDoubleClick;
        public event Action<TrayMenuResult> TrayIconMenuClick;

        private NotifyIcon trayIcon = null;

        public TrayManager()
        {
        }

        /// <summary>
        /// Shows the icon. Must run on the UI thread, whose message loop delivers the icon's
        /// clicks.
        /// </summary>
        public void Start()
        {
            if (trayIcon != null)
            {
                return;
            }

            var menu = new ContextMenuStrip();
            menu.Items.Add(CreateItem(Meta.AppName, TrayMenuResult.App));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(CreateItem("Keypad", TrayMenuResult.Keypad));
            menu.Items.Add(CreateItem("New chat", TrayMenuResult.NewChat));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(CreateItem("Exit", TrayMenuResult.Exit));

            trayIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Meta.AppExecutablePath),
                Text = Meta.AppName,
                ContextMenuStrip = menu
            };
            trayIcon.MouseClick += TrayIcon_MouseClick;
            trayIcon.MouseDoubleClick += TrayIcon_MouseDoubleClick;
            trayIcon.Visible = true;
        }

        /// <summary>
        /// Removes the icon, so none is left behind in the notification area after exit.
        /// </summary>
        public void Stop()
        {
            if (trayIcon != null)
            {
                trayIcon.Visible = false;
                trayIcon.ContextMenuStrip?.Dispose();
                trayIcon.Dispose();
                trayIcon = null;
            }
        }

        private ToolStripMenuItem CreateItem(string text, TrayMenuResult result)
        {
            var item = new ToolStripMenuItem(text);
            item.Click += (sender, e) => TrayIconMenuClick?.Invoke(result);
            return item;
        }

        // The right button opens the menu, so only the left button counts as a click
        private void TrayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                TrayIconClick?.Invoke();
            }
        }

        private void TrayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                TrayIconDoubleClick?.Invoke();
            }
        }
    }
}
