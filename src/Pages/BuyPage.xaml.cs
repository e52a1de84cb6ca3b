/*
 * Code-behind for the page where a user obtains a key: it fills labels and button captions from
 * translation keys, shows the user's email and a generated device identifier, and opens a
 * translated web link or a mail draft when its buttons are tapped. Analytics calls record the page
 * view and the contact tap.
 */
using System;
using Flurry.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace readit.Pages
{
    public partial class BuyPage : ContentPage
    {
        public BuyPage()
        {
            // Must run first, since it creates the named controls that the following lines set.
            InitializeComponent();

            Title = Locales.GetTranslation("buy.title");
            intro.Text = Locales.GetTranslation("buy.intro");
            detailsEmail.Text = String.Format(Locales.GetTranslation("buy.details_email"), AppConfig.UserEmail);
            // The translated text carries a format placeholder that receives the generated device
            // identifier.
            detailsEmailID.Text = String.Format(Locales.GetTranslation("buy.details_deviceID"), PhysicalDevice.GenerateUDID());
            moreInfo.IsVisible = false;
            visitText.IsVisible = false;
            visitBtn.Text = Locales.GetTranslation("buy.visit_btn");
            contact.Text = Locales.GetTranslation("buy.contact");
            emailus.Text = Locales.GetTranslation("buy.emailus");
            emailBtn.Text = Locales.GetTranslation("buy.email_link");

            FlurryMediator.TagPage("Obtain key");
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            // The link comes from the translations, so each locale can point elsewhere; a
            // malformed entry makes the Uri constructor throw.
            Device.OpenUri(new Uri(Locales.GetTranslation("buy.visit_btn_link")));
        }
        
        void OnClickContact(object sender, EventArgs e)
        {
            FlurryMediator.TagAction("click button", "contactus");
            
            // The result has the form mailto:address?subject=…, so the mail app opens a draft
            // already addressed and titled.
            var contactURL = "mailto:" + Locales.GetTranslation("settings.contact_email");
            contactURL += "?subject=Contoso ReadIt support";
            Console.WriteLine("contactURL: " + contactURL);
            Device.OpenUri(new Uri(contactURL));
        }
    }
}
