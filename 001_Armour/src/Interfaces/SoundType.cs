namespace Armour.Interfaces
{
    /// <summary>
    /// The call tones: Calling while an outgoing call rings, Ringing for an incoming call.
    /// </summary>
    public enum SoundType
    {
        Calling,
        Ringing
    }
}
