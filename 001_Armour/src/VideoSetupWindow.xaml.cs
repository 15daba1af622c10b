using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Armour.Core;

namespace Armour
{
    /// <summary>
    /// Interaction logic for VideoSetupWindow.xaml
    /// </summary>
    public partial class VideoSetupWindow : Window
    {
        #region Variables

        /// <summary>
        /// List of support camera devices
        /// </summary>
        private List<CaptureDeviceInfo> devices;

        #endregion

        /// <summary>
        /// -1 marks that no call has been assigned.
        /// </summary>
        public int CallID
        {
            get;
            set;
        } = -1;

        #region Constructor

        /// <summary>
        /// Create class instance and set important variables
        /// </summary>
        public VideoSetupWindow()
        {
            InitializeComponent();
            SetupDevices();
        }

        /// <summary>
        /// Setup device list (fill combobox), select first device and set initial buttons and combobox state 
        /// </summary>
        private void SetupDevices()
        {
            devices = Meta.Core.SIP.GetCaptureDevices(Meta.IsDebugBuild);
            comboDevices.ItemsSource = devices;
            //First set combobox state to minimize combobox events
            if(devices.Count < 2)
            {
                comboDevices.IsEnabled = false;
            }
            if(devices.Count > 0)
            {
                // A negative index means no device is set, and no item is selected then.
                int currentDeviceIndex = Meta.Core.SIP.CurrentCaptureDeviceIndex;
                if(currentDeviceIndex >= 0)
                {
                    for(int i = 0; i < devices.Count; i++)
                    {
                        // The stored index is matched against DeviceID, not the list position,
                        // because the list may not be ordered or contiguous by ID.
                        if (devices[i].DeviceID == currentDeviceIndex)
                        {
                            comboDevices.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no cameras Apply is disabled, since it would have nothing to switch to.
                buttonApply.IsEnabled = false;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Change currently used capture device if some call is initiated and close window by cofirming selection.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Apply does nothing when no call is active or nothing is selected; the window then
            // stays open.
            if (Meta.Calls.CurrentCallID.HasValue)
            {
                CaptureDeviceInfo selectedDevice = comboDevices.SelectedItem as CaptureDeviceInfo;
                if (selectedDevice != null)
                {
                    // Setting DialogResult on a modal window closes it, so the device change below
                    // runs after closing has begun.
                    DialogResult = true;
                    Meta.Core.SIP.CurrentCaptureDeviceIndex = selectedDevice.DeviceID;
                    // The stored device index must be set first, since UpdateCaptureDevice is
                    // given only the call ID.
                    Meta.Core.SIP.UpdateCaptureDevice(Meta.Calls.CurrentCallID.Value);
                    Close();
                }
            }
        }

        /// <summary>
        /// Cancel window by esc key
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        #endregion
    }
}
