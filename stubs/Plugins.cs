// Stand-ins for the plug-ins the app uses, none of which is served here: Plugin.DeviceInfo (the phone's
// model and an Id made once and kept in its storage folder), Plugin.SimpleAudioPlayer (no sound device
// here, so it plays by the clock: a track lasts its length at 16,000 bytes a second) and the Flurry
// analytics agent (no analytics service: each session change and event is shown on the phone and kept
// in its notices).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.Content;
using StandIn;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        /// <summary>
        /// Platform, Model, Version and DeviceName are fixed values here, whereas the plug-in reads
        /// them from the device it runs on.
        /// </summary>
        public Abstractions.Platform Platform => Abstractions.Platform.Android;
        public string Model => "Stand-in phone";
        public string Version => "10";
        public string DeviceName => "readit-phone";

        public string Id
        {
            get
            {
                // Id is a random GUID written once to the storage folder's device-id file, unlike
                // the plug-in, which takes the Android ID from the system.
                var file = Path.Combine(Phone.Current.Storage, "device-id");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file);
            }
        }
    }
}

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }
        double CurrentPosition { get; }
        double Duration { get; }
        void Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new ClockPlayer();

        class ClockPlayer : ISimpleAudioPlayer
        {
            const double BytesPerSecond = 16000;

            double _position;
            DateTime? _playingSince;

            public double Duration { get; private set; }

            public double CurrentPosition =>
                Math.Min(Duration, _position + (_playingSince.HasValue ? (DateTime.UtcNow - _playingSince.Value).TotalSeconds : 0));

            public bool IsPlaying => _playingSince.HasValue && CurrentPosition < Duration;

            public void Load(Stream audioStream)
            {
                // The length comes from the byte count alone, so a 160,000-byte stream lasts 10
                // seconds whatever its format, while the plug-in takes it from the decoded audio.
                Duration = audioStream.Length / BytesPerSecond;
                audioStream.Dispose();
                Stop();
            }

            public void Play()
            {
                Pause();
                if (_position >= Duration)
                    _position = 0;
                _playingSince = DateTime.UtcNow;
            }

            public void Pause()
            {
                _position = CurrentPosition;
                _playingSince = null;
            }

            public void Stop()
            {
                _position = 0;
                _playingSince = null;
            }

            public void Seek(double position)
            {
                _position = Math.Clamp(position, 0, Duration);
                if (_playingSince.HasValue)
                    _playingSince = DateTime.UtcNow;
            }
        }
    }
}

namespace Flurry.Analytics
{
    public static class FlurryAgent
    {
        public static void Init(Context context, string apiKey) => Show("init " + apiKey);

        public static void OnStartSession(Context context) => Show("session start");

        public static void OnEndSession(Context context) => Show("session end");

        public static void LogEvent(string eventId, IDictionary<string, string> parameters) =>
            Show("event " + eventId + " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}");

        static void Show(string what) => Phone.Current.Show("analytics: " + what);
    }
}
