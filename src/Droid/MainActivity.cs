/*
 * Android entry activity that starts Xamarin.Forms, records the app version and starts Flurry
 * analytics. It also publishes itself through the static Current and holds a settable completion
 * source, next to the PickImageId constant, for an image pick result.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;

using Flurry.Analytics;

using Xamarin.Forms.Platform.Android;

namespace readit.Droid
{
	[Activity(Label = "readit", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class MainActivity : FormsAppCompatActivity
	{
		public static readonly int PickImageId = 1000;

		public static MainActivity Current
		{
			get;
			private set;
		}

		public TaskCompletionSource<string> PickImageTaskCompletionSource
		{
			get;
			set;
		}

		protected override void OnCreate(Bundle bundle)
		{
			// Current is assigned before base.OnCreate and LoadApplication, so code run while the
			// Forms app loads can already reach this activity.
			Current = this;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(bundle);
			var packageInfo = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
			AppConfig.SetVersion(packageInfo.VersionName);

			global::Xamarin.Forms.Forms.Init(this, bundle);

			LoadApplication(new App());

			FlurryAgent.Init(this, FlurryManager.API_KEY);
			FlurryMediator.Init();
            FlurryMediator.AppHasStarted();
        }

		protected override void OnStart()
		{
			base.OnStart();
			FlurryAgent.OnStartSession(this);
		}

		protected override void OnStop()
		{
			// The Flurry session is ended before base.OnStop, so it brackets the activity's
			// visible lifetime opened in OnStart.
			FlurryAgent.OnEndSession(this);
			base.OnStop();
		}
	}
}
