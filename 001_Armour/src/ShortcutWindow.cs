/*
 * Window about the app shortcut: one button stops future reminders and closes, and the other
 * restores the shortcut, reports the outcome and closes only on success.
 */
using System.Windows;

namespace Armour;

public partial class ShortcutWindow : Window
{
    public ShortcutWindow()
    {
        InitializeComponent();
    }

    private void DontRemind_Click(object sender, RoutedEventArgs e)
    {
        Meta.Settings.DoNotShowShortcutWarning = true;

        Close();
    }

    private void ApplyFix_Click(object sender, RoutedEventArgs e)
    {
        var result = SystemHelper.RestoreAppShortcut();
        SystemHelper.NotifyAppShortcutRestorationResult(result);

        if (result == AppShortcutRestorationResult.Success)
            Close();
    }
}
