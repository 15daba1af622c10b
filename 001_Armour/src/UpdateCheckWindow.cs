#region Using Directives

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

#endregion Using Directives

namespace Armour
{
	public partial class UpdateCheckWindow : Window
	{
		// ========================================================================
		// FIELDS
		private bool isCancelled;

		// ========================================================================
		// CONSTRUCTORS

		public UpdateCheckWindow()
		{
			InitializeComponent();
		}
		
		// ========================================================================
		// METHODS
		
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			WindowHelper.RemoveSizeButtons(this);
			// Runs the check on a pool thread so the dialog stays responsive. Any window work from
			// the worker must be marshalled back through the dispatcher.
			Task.Run(() => UpdateWorker());
		}
		
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			isCancelled = true;
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Closing by the title bar button cancels too
			isCancelled = true;
		}

		// ========================================================================
		// PRIVATE METHODS

		private void UpdateWorker()
		{
			var update = Meta.Updates.CheckForUpdates();
			// Cancel only sets this flag. The running check is not interrupted, and a cancelled
			// worker shows nothing once the check returns, nor after the pause below.
			if (isCancelled) { return; }

			if (update != null)
			{
				Thread.Sleep(1000);
				App.Self.Dispatcher?.Invoke(new Action(() =>
				{
					if (isCancelled) { return; }
					Close();
					var updateWindow = new UpdateWindow(update);
					updateWindow.Show();
				}));
			}
			else
			{
				Thread.Sleep(500);
				App.Self.Dispatcher?.Invoke(new Action(() =>
				{
					if (isCancelled) { return; }
					Close();
					MessageBox.Show("No updates found!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}));
			}
		}
	}
}
