using System;
using System.IO;
using System.Media;

namespace MASPware
{
    /// <summary>
    /// Plays a WAV sound. A machine without a sound device plays nothing (under Mono, given ALSA's null device; see README).
    /// </summary>
    public class Sound
    {
        private readonly SoundPlayer player;

        public Sound(Stream wav)
        {
            player = new SoundPlayer(wav);
        }

        public void Play()
        {
            try
            {
                player.Play();
            }
            catch (Exception)
            {
            }
        }
    }
}
