/*
 * Preloads one MediaPlayer per sound type and plays or stops them on request. Play rewinds to the
 * start before playing, so a repeated call restarts the sound. Looping players restart themselves
 * from the MediaEnded handler until Stop is called. A SoundType with no entry in the dictionary is
 * ignored by both Play and Stop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Armour.Interfaces;

namespace Armour.Services
{
    public class SoundService : ISoundService
    {
        private readonly Dictionary<SoundType, MediaPlayer> mediaPlayers;

        public SoundService()
        {
            mediaPlayers = new Dictionary<SoundType, MediaPlayer>
            {
                { SoundType.Calling, CreateMediaPlayer("pack://siteoforigin:,,,/Resources/calling.mp3", loop: true) },
                { SoundType.Ringing, CreateMediaPlayer("pack://siteoforigin:,,,/Resources/ringing.mp3", loop: true) },
            };
        }

        public void Play(SoundType sound)
        {
            if (mediaPlayers.TryGetValue(sound, out var player))
            {
                player.Position = TimeSpan.Zero;
                player.Play();
            }
        }

        public void Stop(SoundType sound)
        {
            if (mediaPlayers.TryGetValue(sound, out var player))
            {
                player.Stop();
            }
        }

        private MediaPlayer CreateMediaPlayer(string soundFilePath, bool loop = false)
        {
            var player = new MediaPlayer();
            player.Open(new Uri(soundFilePath));

            if (loop)
            {
                player.MediaEnded += MediaEnded;
            }

            return player;
        }

        private void MediaEnded(object sender, EventArgs e)
        {
            if (sender is MediaPlayer player)
            {
                player.Position = TimeSpan.Zero;
                player.Play();
            }
        }
    }
}
