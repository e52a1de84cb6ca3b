/*
 * Drives the login screen: both entries are prefilled from any stored email, and the button is
 * enabled only while the address is valid and confirmed. A click saves the email and logs in. On
 * success it fetches the user's catalog list, then each linked catalog, then selects a default and
 * swaps the main page. OnSendingData toggles the spinner and button around these awaited calls.
 */
using readit.Model;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace readit.Pages
{
	public partial class LoginPage : ContentPage
	{
		public LoginPage()
		{
			InitializeComponent();

			if (Application.Current.Properties.ContainsKey("UserEmail")) {
				// Prefilling both entries lets a returning user pass the match check in
				// CheckInputs without retyping.
				emailEntry.Text = confirmEmailEntry.Text = (string) Application.Current.Properties["UserEmail"];
			}

			SetTranslations();
			CheckInputs();
			FlurryMediator.TagPage("Login");
		}

		void SetTranslations()
		{
			Title = Locales.GetTranslation("login.page_title");
			appName.Text = "ReadIt " + AppConfig.AppVersion;
			emailEntry.Placeholder = Locales.GetTranslation("login.email_default");
			confirmEmailEntry.Placeholder = Locales.GetTranslation("login.confirm_default");
			loginButton.Text = Locales.GetTranslation("login.button_submit");
			messageLabel.Text = Locales.GetTranslation("login.info_text");
			noKeyBtn.Text = Locales.GetTranslation("login.no_key_bt");
		}

		async void OnLoginButtonClicked(object sender, System.EventArgs e)
		{
			OnSendingData(true);
			AppConfig.SaveEmail(emailEntry.Text);
			RequestResponse response = await App.ServiceManager.LoginUser(emailEntry.Text);
			switch (response.ErrorCode)
			{
				// Code 0 starts the chain GetUserCatalogs, DownloadCatalogs, OpenApp; each async
				// void step shows its own alerts and calls OnSendingData(false) on failure.
				case 0:
					GetUserCatalogs();
					break;
				// Code 1 clears saved configuration after the alert and still opens the app.
				case 1:
					await DisplayAlert(Locales.GetTranslation("login.new_user_error_title"), Locales.GetTranslation("login.new_user_error_text"), Locales.GetTranslation("common.ok"));
					AppConfig.Reset();
					OpenApp();
					break;
				default:
					await DisplayAlert(Locales.GetTranslation("errors.error_generic_title"), Locales.GetTranslation("errors.error_generic_text"), Locales.GetTranslation("common.ok"));
					OnSendingData(false);
					break;
			}
		}

		void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			CheckInputs();
		}

		void CheckInputs()
		{
			bool enable = isValidEmail(emailEntry.Text) && emailEntry.Text == confirmEmailEntry.Text;

			// With both entries empty no error text is shown, but the button stays disabled.
			if (string.IsNullOrEmpty(emailEntry.Text) && string.IsNullOrEmpty(confirmEmailEntry.Text))
			{
				errorLabel.Text = "";
			} else {
				errorLabel.Text = enable ? "" : Locales.GetTranslation("login.error_emails_not_matching");
			}

			loginButton.IsEnabled = enable;
			loginButton.Opacity = enable ? 1 : 0.1;
		}

		async void GetUserCatalogs()
		{
			RequestResponse response = await App.ServiceManager.GetUserCatalogs();
			if (response.ErrorCode == 0)
			{
				AppConfig.SaveUserCatalogs(response.Data);
				DownloadCatalogs();
			} else
			{
				await DisplayAlert("Unknown error", "Something went wrong", "OK");
				OnSendingData(false);
			}
		}

		async void DownloadCatalogs()
		{
			bool hasErrored = false;
			var catalogs = AppConfig.UserCatalogs;
			foreach (Model.Catalog cat in catalogs){
				// Only catalogs whose DeviceLinked is "ok" are fetched; a failed one does not stop
				// the loop, but any failure keeps the user on this page.
				if (cat.DeviceLinked == "ok")
				{
					RequestResponse response = await App.ServiceManager.GetCatalog(cat.Id);
					if (response.ErrorCode == 0)
					{
						AppConfig.AddCatalogItems(cat.Id, response.Data);
					}
					else
					{
						await DisplayAlert("Unknown error", "Could not load catalog '" + cat.Id + "'", "OK");
						hasErrored = true;
					}
				}
			}
			if (hasErrored)
			{
				OnSendingData(false);
			}
			else
			{
				AppConfig.SelectDefaultCatalog();
				OpenApp();
			}
		}

		void OnSendingData(bool sending)
		{
			loginButton.IsEnabled = !sending;
			spinner.IsRunning = spinner.IsVisible = sending;
		}

		async void OpenApp()
		{
			FlurryMediator.HasLoggedIn();
			// The login page is popped before the main page is replaced with a fresh navigation
			// stack.
			await Navigation.PopAsync();
			Application.Current.MainPage = new NavigationPage(new MainViewPage());
		}

		bool isValidEmail(string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			// RegEx to match valid emails:
			// http://www.regular-expressions.info/email.html
			const string pattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
			// IgnoreCase lets uppercase letters match the lowercase classes; \A and \Z anchor the
			// whole input.
			Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
			return regex.IsMatch(value);
		}

		void OnClickedNoKey(object sender, System.EventArgs e)
		{
			this.Navigation.PushAsync(new BuyPage());
		}
	}
}
