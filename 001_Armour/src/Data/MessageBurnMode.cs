namespace Armour.Data
{
    /// <summary>
    /// A contact's default burn mode for messages. Spoof only bluffs a burn, so it needs no burn
    /// time.
    /// </summary>
    public enum MessageBurnMode
    {
        None,
        BurnBeforeLeaving,
        BurnAfterReading,
        Spoof
    }
}
