/*
 * Mirrors an audio player's status for data binding. A caller passes the player to
 * UpdatePlaybackState, usually on the shared Current instance, which copies IsPlaying and builds
 * position/duration text, raising a change notification for each bound name.
 */
using System;
using System.ComponentModel;
using Plugin.SimpleAudioPlayer;

namespace readit.Model
{
	public class PlaybackState : INotifyPropertyChanged
	{

		public static PlaybackState Current = new PlaybackState();

		private bool _isPlaying;
		private string _progressText;

		public void UpdatePlaybackState(ISimpleAudioPlayer player)
		{
			IsPlaying = player.IsPlaying;
			// Both values are treated as seconds; for example, 125.7 and 3725 give "2:05 / 62:05".
			ProgressText = GetTimeString(player.CurrentPosition) + " / " + GetTimeString(player.Duration);
		}

		private string GetTimeString(double totalSeconds)
		{
			var ts = new TimeSpan(0, 0, (int)totalSeconds);
			// Minutes come from TotalMinutes, so they keep counting past an hour instead of
			// wrapping, and the int cast has already dropped any fractional seconds.
			return $"{(int)ts.TotalMinutes}:{ts.Seconds:00}";
		}

		public bool Duration
		{
			get { return _isPlaying; }
			set
			{
				_isPlaying = value;
				OnPropertyChanged("IsPlaying");
				OnPropertyChanged("IsNotPlaying");
			}
		}
		public string ProgressText
		{
			get { return _progressText; }
			set
			{
				_progressText = value;
				OnPropertyChanged("ProgressText");
			}
		}
		public bool IsPlaying
		{
			get { return _isPlaying; }
			set
			{
				_isPlaying = value;
				OnPropertyChanged("IsPlaying");
				OnPropertyChanged("IsNotPlaying");
			}
		}
		public bool IsNotPlaying
		{
			get { return !_isPlaying; }
			// Going through IsPlaying means both the IsPlaying and IsNotPlaying notifications
			// fire.
			set { IsPlaying = !value; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged == null)
				return;

			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

	}
}
