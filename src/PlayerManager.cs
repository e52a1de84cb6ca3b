/*
 * Plays downloaded catalog items through one shared audio player from the SimpleAudioPlayer
 * plugin. PlayItem finds the local file through DownloadManager, loads it and starts playback.
 * While playback runs, a half-second timer refreshes PlaybackState and raises Updated. Init must
 * run before playback, since playback uses the player that Init creates.
 */
using System;
using System.IO;

using Xamarin.Forms;

using readit.Model;
using Plugin.SimpleAudioPlayer;
using Android.Net;
using Android;
using Android.App;
using Android.OS;

namespace readit
{
    public class PlayerManager : ContentPage
    {
        public static event EventHandler Updated;
        private static String _currentFile;
        private static ISimpleAudioPlayer _player;

        public static void Init()
        {
            _player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            PlaybackState.Current.UpdatePlaybackState(_player);
        }

        public static ISimpleAudioPlayer GetPlayer()
        {
            return _player;
        }

        public static void PlayItem(CatalogItem item)
        {
            // The path is remembered even when the file is missing, in which case nothing is
            // loaded and playback does not start.
            _currentFile = DownloadManager.GetItemFileLocalPath(item);
            InitPlayback();
        }

        private static void InitPlayback()
        {
            if (File.Exists(_currentFile))
            {
                FileStream fileStream = new FileStream(_currentFile, FileMode.Open, FileAccess.Read);
                _player.Load(fileStream);
                Play();
            }
            else
            {
                Console.WriteLine("invalid path");
            }
        }

        static private bool UpdatePosition()
        {
            PlaybackState.Current.UpdatePlaybackState(_player);
            Updated(_player, EventArgs.Empty);
            // Returning false ends the timer, so after a pause or stop the updates end at the next
            // tick. Updated needs a subscriber, as it is invoked without a null check.
            return _player.IsPlaying;
        }


        public static void StopItem()
        {
            _player.Stop();
        }

        static public void SeekTo(long position)
        {
        }

        public static void Pause()
        {
            _player.Pause();
        }

        public static void Play()
        {
            // If the player is already playing, a timer is already running, so returning here
            // avoids starting a second one.
            if (_player.IsPlaying)
            {
                return;
            }
            _player.Play();
            Device.StartTimer(TimeSpan.FromSeconds(0.5), UpdatePosition);
        }
    }
}
