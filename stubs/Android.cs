// Stand-in for the parts of the Android API (Mono.Android) that the app calls: activities and their
// attribute, the application context with its package manager and files, bundles, the Downloads folder
// name, Uri parsing and java.io.File. The package name and version are read from the app's
// AndroidManifest.xml, copied beside the program; files are kept in the phone's storage folder.
using System;
using System.IO;
using System.Xml.Linq;

using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        // What the system calls; the phone is the system here.
        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformStop() => OnStop();
    }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        internal static readonly XElement Manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public string PackageName => (string)Manifest.Attribute("package");

        public PackageManager PackageManager { get; } = new PackageManager();

        // The app's own folder on external storage, created on demand.
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(StandIn.Phone.Current.Storage, "Android", "data", PackageName, "files", type);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = (string)Context.Manifest.Attribute(AndroidNs + "versionName") };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }
}

namespace Android.Net
{
    public class Uri
    {
        // The decoded path, as Android gives it: an escaped '/' is a '/' again.
        public string Path { get; private set; }

        public static Uri Parse(string uriString)
        {
            return new Uri
            {
                Path = System.Uri.UnescapeDataString(System.Uri.TryCreate(uriString, UriKind.Absolute, out var absolute) ? absolute.AbsolutePath : uriString.Split('?', '#')[0])
            };
        }
    }
}

namespace Java.IO
{
    public class File
    {
        readonly string _path;

        public File(string path) { _path = path; }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);
    }
}
