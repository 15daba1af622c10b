/*
 * Builds view models by resolving each one's service dependencies from the IServiceProvider given
 * at construction. It passes those services, along with any contact or search text the caller
 * supplies, to the view model's constructor. Every call returns a new instance, and nothing is
 * cached. Several view models receive IViewModelFactory itself, resolved from the same provider,
 * so they can create nested view models through this same path. GetRequiredService throws
 * InvalidOperationException when a service is not registered, so each interface listed here must
 * be registered before the matching method runs.
 */
using System;
using Armour.Data;
using Armour.Interfaces;
using Armour.MVVM.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Armour.Factories
{
    public class ViewModelFactory : IViewModelFactory
    {
        /// <summary>
        /// The container every Create method resolves from; the factory holds no other state.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        public ViewModelFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public AboutViewModel CreateAboutViewModel()
        {
            return new AboutViewModel(serviceProvider.GetRequiredService<IAppInfoService>(),
                                      serviceProvider.GetRequiredService<IWindowService>());
        }

        /// <summary>
        /// showPresence defaults to true and is passed through unchanged; the avatar gets the
        /// presence and image services but no factory.
        /// </summary>
        public AvatarViewModel CreateAvatarViewModel(Contact contact, bool showPresence = true)
        {
            return new AvatarViewModel(serviceProvider.GetRequiredService<IPresenceService>(),
                                       serviceProvider.GetRequiredService<IImageService>(),
                                       contact,
                                       showPresence);
        }

        /// <summary>
        /// Needs no services, so the contact goes straight to the constructor.
        /// </summary>
        public BurnOptionsViewModel CreateBurnOptionsViewModel(Contact contact)
        {
            return new BurnOptionsViewModel(contact);
        }

        public ContactActionsViewModel CreateContactActionsViewModel(Contact contact)
        {
            return new ContactActionsViewModel(serviceProvider.GetRequiredService<ICallService>(),
                                               serviceProvider.GetRequiredService<IChatService>(),
                                               serviceProvider.GetRequiredService<IContactsService>(),
                                               contact);
        }

        /// <summary>
        /// searchResult defaults to the empty string, not null, when the caller omits it.
        /// </summary>
        public ContactDetailViewModel CreateContactDetailViewModel(Contact contact, string searchResult = "")
        {
            // The factory is resolved from the provider rather than passed as this, so the view
            // model gets whatever instance the container registers for IViewModelFactory.
            return new ContactDetailViewModel(serviceProvider.GetRequiredService<IViewModelFactory>(),
                                              contact,
                                              searchResult);
        }

        public ContactListViewModel CreateContactListViewModel()
        {
            return new ContactListViewModel(serviceProvider.GetRequiredService<IViewModelFactory>(),
                                            serviceProvider.GetRequiredService<IContactsService>(),
                                            serviceProvider.GetRequiredService<IBssService>(),
                                            serviceProvider.GetRequiredService<IGddService>());
        }

        public ContactViewModel CreateContactViewModel(Contact contact, string searchResult = "")
        {
            return new ContactViewModel(serviceProvider.GetRequiredService<IViewModelFactory>(),
                                        serviceProvider.GetRequiredService<IContactsService>(),
                                        contact,
                                        searchResult);
        }

        /// <summary>
        /// Takes no contact argument; only services are passed in.
        /// </summary>
        public EditContactViewModel CreateEditContactViewModel()
        {
            return new EditContactViewModel(serviceProvider.GetRequiredService<IViewModelFactory>(),
                                            serviceProvider.GetRequiredService<IContactsService>(),
                                            serviceProvider.GetRequiredService<IKmsService>(),
                                            serviceProvider.GetRequiredService<IImageService>(),
                                            serviceProvider.GetRequiredService<ISettingsService>());
        }

        public ChatListViewModel CreateMessageListViewModel()
        {
            return new ChatListViewModel();
        }

        public PillViewModel CreatePillViewModel(Contact contact)
        {
            return new PillViewModel(serviceProvider.GetRequiredService<IKmsService>(),
                                     contact);
        }
    }
}
