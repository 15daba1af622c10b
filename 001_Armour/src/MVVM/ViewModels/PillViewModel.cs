/*
 * Picks the text and icon glyph for a contact's pill badge. Conferences get the conference label.
 * Device contacts whose community the KMS service reports as external get the external label.
 * Every other contact keeps empty text and icon.
 */
using Armour.Data;
using Armour.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
 
namespace Armour.MVVM.ViewModels
{
	public class PillViewModel : ObservableObject
	{
        #region Fields
        private string text;
        private string icon;
        #endregion

        #region Properties
        /// <summary>
        /// The text shown on the pill.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }


        /// <summary>
        /// The segoe ui icon shown on the pill.
        /// </summary>
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }
        #endregion

        #region Constructors
        public PillViewModel(IKmsService kmsService, Contact contact)
        {
            // Set defaults
            Text = string.Empty;
            // These empty defaults are what a contact keeps when neither check below matches.
            Icon = string.Empty;

            // Check for conferences
            if (contact.Type == ContactType.Conference)
            {
                Text = Properties.Resources.Conference;
                Icon = "\uEBDA";
                // Returning here skips the device check and its KMS lookup.
                return;
            }

            // Check for external agents
            if (contact.Type == ContactType.Device)
            {
                string community = contact.User.Community;
                // The KMS lookup runs only for device contacts. A device in a community that is
                // not external falls through and keeps the empty defaults.
                var type = kmsService.GetCommunityDetails(community).Type;
                if (type == CommunityDetails.CommunityType.External)
                {
                    Text = Properties.Resources.External;
                    Icon = "\uE717";
                    return;
                }
            }
        }
        #endregion
    }
}
