/*
 * Plays one source over and over: Play opens a new MediaPlayer on the source's resolved path and
 * rewinds it each time it ends, until Stop closes it.
 */
using System;
using System.Windows.Media;
using BelbeTra.VendingMachines.Tagging.UI.Utils;

namespace BelbeTra.VendingMachines.Tagging.UI.Core
{
    /// <summary>
    /// Plays a sound file of the program folder in a loop.
    /// </summary>
    public class SoundPlayer
    {
        private readonly Uri _source;
        private MediaPlayer _player;

        public SoundPlayer(Uri source)
        {
            _source = source;
        }

        public void Play()
        {
            // Stopping first leaves at most one player from this instance playing.
            Stop();
            _player = new MediaPlayer();
            _player.MediaEnded += (sender, e) =>
            {
                _player.Position = TimeSpan.Zero;
                _player.Play();
            };
            _player.Open(new Uri(SoftwareInfo.GetAbsoluteUriFor(_source.OriginalString)));
            _player.Play();
        }

        public void Stop()
        {
            // The null check lets Stop be called before Play, or twice in a row.
            if (_player == null)
                return;
            _player.Stop();
            _player.Close();
            _player = null;
        }
    }
}
