namespace Armour
{
    /// <summary>
    /// Brings data written by an older app version up to date. Meta runs it once the storage is
    /// decrypted, choosing the steps by the previous version.
    /// </summary>
    public class UpgradeRunner
    {
        /// <summary>
        /// Contacts saved by 1.0.x were never subscribed to presence; subscribe every contact that
        /// has no presence state yet.
        /// </summary>
        public void Upgrade1_0_x_to_1_1()
        {
            Meta.Log("Upgrading settings from 1.0.x to 1.1");
            Meta.Contacts.UpdateRegistrations();
        }
    }
}
