/*
 * Builds the settings screen: translated labels for the XAML controls, one cell per purchased
 * catalog, and a picker for choosing the preferred catalog among those linked to this device. The
 * constructor runs InitializeComponent first because every later step uses the named XAML
 * elements. When there is no catalog list, the section shows a single notice and the picker
 * section is removed. Otherwise BuildCatalog fills two parallel lists, and OnPickerIndexChanged
 * reads them by the picker's index to save the chosen catalog id. Buttons handle logout,
 * contacting support by mail and opening the buy page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using readit.Model;

namespace readit.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Display texts for the picker entries, kept in the same order as catalogListID.
        /// </summary>
        List<string> catalogList;
        /// <summary>
        /// Catalog ids for the picker entries, so that a selected picker index maps back to an id
        /// that can be saved.
        /// </summary>
        List<string> catalogListID;
        #region Main Binding table
        public ObservableCollection<Language> Languages { get; }
        #endregion

        public SettingsPage()
        {
            InitializeComponent();
            SetTranslations();

            // Only a null list leads to the no-catalog view. An empty list still goes through
            // BuildCatalog, which then removes the picker section because there is nothing to
            // list.
            if (AppConfig.UserCatalogs != null)
            {
                BuildCatalog();
            }
            else
            {
                NoCatalog();
            }

            FlurryMediator.TagPage("Settings");
        }

        private void SetTranslations()
        {
            this.Title = Locales.GetTranslation("settings.page_title");
            catalogsSection.Title = Locales.GetTranslation("settings.catalogs_title");
            logoutBtn.Text = Locales.GetTranslation("settings.logout_btn");
            buyBtn.Text = Locales.GetTranslation("settings.catalogs_obtain_btn");
            contactBtn.Text = Locales.GetTranslation("settings.contact_btn");
            activeCatalog.Text = Locales.GetTranslation("settings.active_catalog");
        }

        private void NoCatalog()
        {
            var section = new StackLayout
            {
                Padding = 10,
                Spacing = 5
            };
            var viewCell = new ViewCell { View = section };
            Label notLabel = new Label();
            notLabel.Text = Locales.GetTranslation("settings.no_keys");
            section.Children.Add(notLabel);
            catalogsSection.Add(viewCell);
            // With no catalogs there is nothing to choose, so the picker section is dropped from
            // the table.
            View.Root.Remove(PickerSection);
        }

        private void BuildCatalog()
        {
            double titleSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            double detailSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

            catalogList = new List<string>();
            catalogListID = new List<string>();
            // currentIndex starts at -1 so the first selectable catalog gets index 0.
            // preferredIndex stays 0 unless the saved preferred catalog is among the selectable
            // ones.
            int preferredIndex=0;
            int currentIndex=-1;

            foreach (Catalog catalog in AppConfig.UserCatalogs)
            {
                // Catalogs that are not purchased get no cell and never reach the picker.
                if (catalog.Purchased)
                {
                    bool isAvailable = false;
                    var section = new StackLayout
                    {
                        Padding = 10,
                        Spacing = 5
                    };
                    var viewCell = new ViewCell { View = section };
                    Label name = new Label();
                    name.Text = string.Format(Locales.GetTranslation("settings.catalog_text"), catalog.Id);
                    section.Children.Add(name);
                    Label expireIn = new Label();
                    expireIn.FontSize = detailSize;

                    // The expiry text is the default detail line; a catalog linked to another
                    // device replaces it below.
                    string txt = string.Format(Locales.GetTranslation("settings.key_expiring_in"), catalog.Key.ExpiredIn);
                    if (catalog.Purchased)
                    {
                        Label purchased = new Label();
                        purchased.FontSize = detailSize;
                        purchased.Text = string.Format(Locales.GetTranslation("settings.key_purchased"), catalog.Key.PurchasedDate);
                        section.Children.Add(purchased);

                        // Only "ok" makes the catalog selectable. "none", "other" and any unknown
                        // value leave it out of the picker.
                        switch (catalog.DeviceLinked)
                        {
                            case "none":
                                break;
                            case "ok":
                                isAvailable = true;
                                break;
                            case "other":
                                txt = Locales.GetTranslation("settings.key_available_on_other_device");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        txt = Locales.GetTranslation("settings.key_not_valid");
                    }

                    expireIn.Text = txt;
                    section.Children.Add(expireIn);
                    catalogsSection.Add(viewCell);

                    // Example: with A "ok", B "other" and C "ok", and C saved as preferred, A gets
                    // index 0 and C gets index 1, so preferredIndex becomes 1. B shows a cell but
                    // gets no picker entry.
                    if (isAvailable)
                    {
                        currentIndex++;
                        catalogList.Add(string.Format(Locales.GetTranslation("settings.catalog_text"), catalog.Id));
                        catalogListID.Add(catalog.Id);
                        // Looked up for each linked catalog; a null result leaves preferredIndex at
                        // 0.
                        Catalog preferredCatalog = AppConfig.GetPreferredCatalog();
                        if (preferredCatalog != null && catalog.Id == preferredCatalog.Id)
                        {
                            preferredIndex = currentIndex;
                        }
                    }
                }
            }

            // With zero or one selectable catalog there is no choice to offer, so the picker
            // section is removed.
            if (catalogList.Count <= 1)
            {
                View.Root.Remove(PickerSection);
            }
            else
            {
                languagePicker.ItemsSource = catalogList;
                languagePicker.SelectedIndex = preferredIndex;
                // The handler is attached after the initial SelectedIndex is set, so that setting
                // the initial selection does not save it again as a preference.
                languagePicker.SelectedIndexChanged += OnPickerIndexChanged;
            }
        }

        /// <summary>
        /// Stops playback and pops this page, then replaces MainPage with a new navigation stack
        /// rooted at LoginPage, which discards the previous screens.
        /// </summary>
        private async void OnClickLogout(object sender, EventArgs e)
        {
            FlurryMediator.TagAction("click button", "logout");
            PlayerManager.StopItem();
            await Navigation.PopAsync();
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
        }

        private void OnClickContact(object sender, EventArgs e)
        {
            FlurryMediator.TagAction("click button", "contactus");

            // The address comes from the translation table. Device.OpenUri passes the mailto link
            // to the platform's mail handler.
            string mailString = "mailto:" + Locales.GetTranslation("settings.contact_email");
            mailString += "?subject=Acme ReadIt support";
            Console.WriteLine("contactURL: " + mailString);
            Device.OpenUri(new Uri(mailString));
        }

        private void OnClickBuy(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BuyPage());
        }

        private void OnPickerIndexChanged(object sender, EventArgs e)
        {
            Console.WriteLine("here: ");
            // The selected index picks the id at the same position in catalogListID, because
            // BuildCatalog added ids in the same order as the picker items.
            AppConfig.SavePreferredCatalog(catalogListID[languagePicker.SelectedIndex]);
        }
    }
}
