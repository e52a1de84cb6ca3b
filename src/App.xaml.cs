/*
 * Creates one shared ReaditServiceManager, exposed statically with a private setter, then shows
 * InitPage inside a NavigationPage; sleeping stops and resuming restarts the FlurryMediator
 * session.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace readit
{
    public partial class App : Application
    {
        public static readit.Data.ReaditServiceManager ServiceManager
        {
            private set;
            get;
        }

        public App()
        {
            InitializeComponent();

            // Assigned before InitPage is constructed, so that page can already read
            // App.ServiceManager.
            ServiceManager = new Data.ReaditServiceManager();

            MainPage = new NavigationPage(new Pages.InitPage());
        }

        protected override void OnStart ()
        {
        }

        protected override void OnSleep ()
        {
            FlurryMediator.StopSession();
        }

        protected override void OnResume ()
        {
            FlurryMediator.StartSession();
        }
    }
}
