/*
 * Startup page that initializes the app services, fetches locales, and then replaces the main page
 * with a login page; if the fetch fails, it shows an alert and retries.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace readit.Pages
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InitPage : ContentPage
	{
		public InitPage ()
		{
			InitializeComponent ();

			AppConfig.Init();
			PhysicalDevice.Init();
            DownloadManager.Init();
			PlayerManager.Init();

			GetLocales();
		}

		private async void GetLocales() {
			var response = await App.ServiceManager.GetLocales();
			if (response.ErrorCode == 0) {
				Locales.Init(response.Data);
				OpenLogin();
			}
			else {
				OnError();
			}

		}

		private async void OnError() {
			await DisplayAlert("Error loading config", "Please check you are connected to internet, and try again.", "OK");
			// This retries with no limit, so the page stays here until the locale fetch succeeds.
			GetLocales();
		}

		private async void OpenLogin() {
			await this.Navigation.PopAsync();
			// The new NavigationPage starts a fresh stack with login as its root.
			Application.Current.MainPage = new NavigationPage(new LoginPage());
		}
		 
	}
}
