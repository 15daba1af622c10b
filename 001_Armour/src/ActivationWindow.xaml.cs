using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Takes the activation data, hands it to the connection manager, which runs the core's
    /// bootstrap, and shows the result. ShowDialog returns true only after a successful bootstrap.
    /// </summary>
    public partial class ActivationWindow : Window
    {
        private bool isInProgress;

        public ActivationWindow()
        {
            InitializeComponent();

            // Launched with a provisioning link: its data fills the fields
            if (Meta.LaunchAction == AppLaunchAction.DeepLink && Meta.LaunchURI?.Host == "provision")
            {
                var query = StringHelper.ParseQueryString(Meta.LaunchURI.Query);
                if (query.TryGetValue("bss_server", out string server)) serverBox.Text = server;
                if (query.TryGetValue("activation_id", out string activation)) activationBox.Text = activation;
                if (query.TryGetValue("service_auth", out string serviceAuth)) serviceAuthBox.Password = serviceAuth;
                if (query.TryGetValue("pin", out string pin)) pinBox.Password = pin;
            }

            Validate();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            serverBox.Focus();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // The bootstrap cannot be interrupted, so the window stays until it has answered.
            if (isInProgress)
            {
                e.Cancel = true;
            }
        }

        private void Validate()
        {
            activateButton.IsEnabled = !isInProgress
                && !string.IsNullOrWhiteSpace(serverBox.Text)
                && !string.IsNullOrWhiteSpace(activationBox.Text);
        }

        private void Field_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private async void Activate_Click(object sender, RoutedEventArgs e)
        {
            // Optional values left empty are passed as null.
            var data = new ConnectionManager.ProvisioningData
            {
                BSSServer = serverBox.Text.Trim(),
                ActivationID = activationBox.Text.Trim(),
                ServiceAuth = string.IsNullOrEmpty(serviceAuthBox.Password) ? null : serviceAuthBox.Password,
                PIN = string.IsNullOrEmpty(pinBox.Password) ? null : pinBox.Password
            };

            isInProgress = true;
            cancelButton.IsEnabled = false;
            resultText.Text = "Activating...";
            Validate();

            // The bootstrap talks to the server, so it runs off the UI thread.
            var result = await Task.Run(() => Meta.Connect.Provision(data));

            isInProgress = false;
            cancelButton.IsEnabled = true;
            Validate();

            if (result == BssResultCode.Success)
            {
                DialogResult = true;
            }
            else
            {
                resultText.Text = "Activation failed: " + CoreHelper.ExplainBssResult(result);
            }
        }
    }
}
