/*
 * Shows the main tabbed screen: once the XAML loads, it sets the page and tab titles from
 * translated strings, adds the app version to the page title, and pushes the settings page when
 * its handler runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;

namespace readit.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainViewPage : TabbedPage
    {
        public MainViewPage()
        {
            InitializeComponent();
            this.Title = Locales.GetTranslation("mainPage.page_title") + " " + AppConfig.AppVersion;
            tabLibrary.Title = Locales.GetTranslation("mainPage.tab_library");
            tabFavourites.Title = Locales.GetTranslation("mainPage.tab_favourites");
        }

        private void Click_OpenSettings(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage());
        }
    }
}
