/*
 * Declares a factory for the app's view models. Most methods take the Data.Contact being
 * presented; showPresence defaults to true and searchResult may be left out.
 */
using Armour.Data;
using Armour.MVVM.ViewModels;

namespace Armour.Factories
{
    public interface IViewModelFactory
    {
        AvatarViewModel CreateAvatarViewModel(Contact contact, bool showPresence = true);

        ContactActionsViewModel CreateContactActionsViewModel(Contact contact);

        EditContactViewModel CreateEditContactViewModel();

        ContactViewModel CreateContactViewModel(Contact contact, string searchResult = "");

        ContactDetailViewModel CreateContactDetailViewModel(Contact contact, string searchResult = "");

        ContactListViewModel CreateContactListViewModel();

        BurnOptionsViewModel CreateBurnOptionsViewModel(Contact contact);

        AboutViewModel CreateAboutViewModel();

        ChatListViewModel CreateMessageListViewModel();

        PillViewModel CreatePillViewModel(Contact contact);
    }
}
