/*
 * Exposes the avatar folder path taken from Meta.AppFolderAvatars.
 */
using Armour.Interfaces;

namespace Armour.CliServices
{
    public class CliSettingsService : ISettingsService
    {
        public string AvatarFolderPath => Meta.AppFolderAvatars;
    }
}
