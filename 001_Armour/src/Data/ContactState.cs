namespace Armour.Data
{
    /// <summary>
    /// The key exchange state of a contact.
    /// </summary>
    public enum ContactState
    {
        NotArmour,
        KeyTransferPending,
        ExchangeKey,
        KeyFingerprintSend,
        KeySynchronised,
        KeyUpdateNeeded,
        KeyRevoked,
        SelfIdentity
    }
}
