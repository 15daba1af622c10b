/*
 * Lets the user choose whether a message burns on read, on send or not at all, and for how long,
 * and exposes the choice as BurnMode and a BurnTime in seconds. The radio buttons are the only
 * store of the mode, while days, hours and minutes live in fields bound to up-down controls
 * through DataContext. Every change to a time part or to the mode reruns CheckValidity, which
 * flags an enabled burn with an all-zero duration. A Remember checkbox is shown or hidden
 * according to Persistence.
 */
using Armour.Core;
using System.ComponentModel;
using System.Windows;

namespace Armour
{
    public partial class BurnOptionsPicker : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public enum PersistenceType
        {
            Contact,
            Group,
            None
        }

        const string RememberForContact = "Remember for all messages sent to this contact";
        const string RememberForGroup = "Remember for all messages sent to this group";

        private PersistenceType persistence = PersistenceType.None;
        private bool isBurnTimeValid = false;

        private int days;
        private int hours;
        private int minutes;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBurnEnabled => BurnMode != MessageBurnMode.Off;
        public bool IsRememberChecked => checkRemember.IsChecked.GetValueOrDefault();

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsBurnTimeValid
        {
            get => isBurnTimeValid;
            set
            {
                isBurnTimeValid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBurnTimeValid)));
            }
        }

        public int Days
        {
            get => days;
            set
            {
                days = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Days)));
                CheckValidity();
            }
        }

        public int Hours
        {
            get => hours;
            set
            {
                hours = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Hours)));
                CheckValidity();
            }
        }

        public int Minutes
        {
            get => minutes;
            set
            {
                minutes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Minutes)));
                CheckValidity();
            }
        }

        public PersistenceType Persistence
        {
            get => persistence;
            set
            {
                // The field starts at None, so assigning None before anything else changes nothing
                // and the markup's own visibility stays in effect.
                if (persistence != value)
                {
                    persistence = value;

                    switch (value)
                    {
                        case PersistenceType.Contact: checkRemember.Content = RememberForContact; break;
                        case PersistenceType.Group: checkRemember.Content = RememberForGroup; break;
                    }

                    // None hides both the checkbox and its rectangle but keeps the previous
                    // caption.
                    rectRemember.Visibility =
                    checkRemember.Visibility = value == PersistenceType.None
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                }
            }
        }

        public MessageBurnMode BurnMode
        {
            get
            {
                // OnRead is tested first, so it wins if both radios report checked. When setting,
                // any value other than OnRead or OnSend checks radioNone.
                if (radioOnRead.IsChecked.GetValueOrDefault()) 
                    return MessageBurnMode.OnRead;

                if (radioOnSend.IsChecked.GetValueOrDefault())
                    return MessageBurnMode.OnSend;

                return MessageBurnMode.Off;
            }

            set
            {
                switch (value)
                {
                    case MessageBurnMode.OnRead: 
                        radioOnRead.IsChecked = true; 
                        break;

                    case MessageBurnMode.OnSend: 
                        radioOnSend.IsChecked = true; 
                        break;

                    default: 
                        radioNone.IsChecked = true; 
                        break;
                }
            }
        }

        public uint BurnTime
        {
            get => TimeFromControls();
            set => ControlsFromTime(value);
        }

        public BurnOptionsPicker()
        {
            InitializeComponent();
            DataContext = this;

            daysUpDown.Init();
            hoursUpDown.Init();
            minutesUpDown.Init();

            CheckValidity();
        }

        private uint TimeFromControls()
        {
            if (BurnMode != MessageBurnMode.Off)
            {
                int total = Days * BurnHelper.DayInSeconds + Hours * BurnHelper.HourInSeconds + Minutes * BurnHelper.MinuteInSeconds;

                // A zero duration with burning on becomes one minute. For example, OnRead with 0
                // days, 0 hours and 0 minutes returns BurnHelper.MinuteInSeconds.
                if (total == 0)
                    total = BurnHelper.MinuteInSeconds;

                return (uint)total;
            }

            return 0;
        }

        private void ControlsFromTime(uint time)
        {
            // These locals shadow the fields, so the assignments at the end go through the
            // properties, each raising PropertyChanged and rerunning CheckValidity. A time of 0
            // leaves the controls at 0 days, 0 hours and 1 minute.
            int days = 0, hours = 0, minutes = 1;

            if (time > 0)
            {
                var interval = BurnHelper.ParseTimestamp((int)time);
                
                days = interval.Item1;
                hours = interval.Item2;
                minutes = interval.Item3;

                // If the parsed parts are all zero, one minute is shown instead, matching the
                // fallback in TimeFromControls.
                if (days == 0 && hours == 0 && minutes == 0)
                    minutes = 1;
            }

            Days = days;
            Hours = hours;
            Minutes = minutes;
        }

        private void RadioState_Changed(object sender, RoutedEventArgs e)
        {
            // IsBurnEnabled is computed from the radios, so its change must be announced here.
            // Switching to Off also makes an all-zero time valid again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBurnEnabled)));
            CheckValidity();
        }

        #region Validity

        private void CheckValidity()
        {
            if (BurnMode != MessageBurnMode.Off && Days == 0 && Hours == 0 && Minutes == 0)
                IsBurnTimeValid = false;
            else
                IsBurnTimeValid = true;
        }

        #endregion
    }
}
