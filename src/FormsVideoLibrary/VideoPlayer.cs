using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// Plays the video of its Source; each platform's renderer shows it.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer));

        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }

    public abstract class VideoSource
    {
    }

    /// <summary>
    /// A video kept in a file on the device.
    /// </summary>
    public class FileVideoSource : VideoSource
    {
        public string File { get; set; }
    }
}
