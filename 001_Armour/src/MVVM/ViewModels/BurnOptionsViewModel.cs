using Armour.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Armour.MVVM.ViewModels
{
	/// <summary>
	/// Edits a contact's self-destruct timer as days, hours and minutes, and tracks whether the
	/// combination is valid.
	/// </summary>
	public class BurnOptionsViewModel : ObservableObject
	{
        #region Fields
        private Contact contact;
        private int days;
        private int hours;
        private int minutes;
        private MessageBurnMode messageBurnMode;
        private bool isBurnTimeValid;
        #endregion


        #region Properties
        public Contact Contact
        {
            get { return contact; }
            set { SetProperty(ref contact, value); }
        }


        public int Days
        {
            get { return days; }
            set
            {
                SetProperty(ref days, value);
                // Every setter revalidates, so IsBurnTimeValid follows each field as it changes.
                CheckValidity();
            }
        }

        public int Hours
        {
            get { return hours; }
            set
            {
                SetProperty(ref hours, value);
                CheckValidity();
            }
        }

        public int Minutes
        {
            get { return minutes; }
            set
            {
                SetProperty(ref minutes, value);
                CheckValidity();
            }
        }

        public MessageBurnMode MessageBurnMode
        {
            get { return messageBurnMode; }
            set
            {
                SetProperty(ref messageBurnMode, value);
                CheckValidity();
            }
        }

        public bool IsBurnTimeValid
        {
            get { return isBurnTimeValid; }
            set { SetProperty(ref isBurnTimeValid, value); }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="contact">The contact where these settings come from</param>
        public BurnOptionsViewModel(Contact contact)
        {
            Contact = contact;

            // If no burn time is set, set the default to 60 seconds
            if (Contact.DefaultMessageBurnTime == 0)
            {
                // A stored time of zero means none is set, and the editor starts at one minute.
                Days = 0;
                Hours = 0;
                Minutes = 1;
            }
            else
            {
                // If a burn time is set, parse it
                (int d, int h, int m) timestampTuple = BurnHelper.ParseTimestamp((int)Contact.DefaultMessageBurnTime);
                Days = timestampTuple.d;
                Hours = timestampTuple.h;
                Minutes = timestampTuple.m;
            }

            // The mode is set after the time fields, so the final validity check sees the complete
            // state.
            MessageBurnMode = contact.DefaultMessageBurnMode;
            CheckValidity();
        }
        #endregion

        /// <summary>
        /// Checks whether the burn settings are valid.
        /// </summary>
        /// <remarks>
        /// The settings are valid when burning is turned off, or when a non-zero burn time is set.
        /// </remarks>
        private void CheckValidity()
        {
            // Burning with a zero duration is invalid; with mode None any time is accepted,
            // including all zeros.
            if (MessageBurnMode != MessageBurnMode.None && Days == 0 && Hours == 0 && Minutes == 0)
            {
                IsBurnTimeValid = false;
                return;
            }

            IsBurnTimeValid = true;
        }
    }
}
