namespace Armour.Interfaces
{
    /// <summary>
    /// Plays and stops the looped call tones.
    /// </summary>
    public interface ISoundService
    {
        void Play(SoundType sound);

        void Stop(SoundType sound);
    }
}
