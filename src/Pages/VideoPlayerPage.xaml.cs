/*
 * Page that plays a catalog item's downloaded file; the local path is resolved once at
 * construction and given to the player each time the page appears.
 */
using FormsVideoLibrary;
using readit.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace readit.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoPlayerPage : ContentPage
	{
		private string _currentFile;

		public VideoPlayerPage (CatalogItem item)
		{
			_currentFile = DownloadManager.GetItemFileLocalPath(item);
			InitializeComponent ();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
            
			videoPlayer.Source = new FileVideoSource { File = _currentFile };
		} 
	}
}
