/*
 * Wraps one run of the app for a test. It starts a WebService in this process unless told not to,
 * then starts the app in a Phone over a fresh temp storage folder, and offers Do and Until to
 * drive and watch the screen. Start() acts as a new process: it resets AppConfig's statics and
 * PlayerManager's Updated field before a new Phone starts, so only the storage folder carries
 * state over. Dispose closes the phone and the server, deletes every storage folder made, and
 * fails the test if any notice began with CRASH.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Server;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace readit.Tests
{
    /// <summary>
    /// The app started on the stand-in phone as the launcher starts it, with its own storage folder,
    /// and the web service in this process.
    /// </summary>
    sealed class LaunchedApp : IDisposable
    {
        /// <summary>
        /// Every folder made is kept so Dispose can delete them all; the last one is the current
        /// Storage.
        /// </summary>
        readonly List<string> _storages = new List<string>();
        public WebService Server;
        public Phone Phone;

        public LaunchedApp(bool serverUp = true)
        {
            if (serverUp)
                StartServer();
            Start(NewStorage());
        }

        public string Storage => _storages[_storages.Count - 1];

        public string NewStorage()
        {
            _storages.Add(Path.Combine(Path.GetTempPath(), "readit-test-" + Guid.NewGuid().ToString("N")));
            return Storage;
        }

        public void StartServer()
        {
            Server = new WebService();
            Server.Start();
        }

        // A new process on the phone: the app's statics start over.
        public void Start(string storage = null)
        {
            Phone?.Dispose();
            AppConfig.UserEmail = AppConfig.UserPreferredCatalog = "";
            AppConfig.UserCatalogs = null;
            AppConfig.UserFavourites = null;
            // Updated is non-public and static, so it is cleared through reflection; otherwise its
            // value from the previous run would survive in this process.
            typeof(PlayerManager).GetField(nameof(PlayerManager.Updated), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // TextWriter.Null keeps the phone's output out of the test log.
            Phone = new Phone(storage ?? Storage) { Output = TextWriter.Null };
            Phone.Start();
        }

        public string Do(string command) => Phone.Screen.Do(command);

        public string Until(string text)
        {
            var watch = Stopwatch.StartNew();
            string screen;
            while (!(screen = Do("show")).Contains(text))
            {
                // Polls every 50 ms for up to 10 seconds, then fails with the last screen in the
                // message.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "'" + text + "' never showed on:\n" + screen);
                Thread.Sleep(50);
            }
            return screen;
        }

        public string SignIn(string email, string expect = "tabs: <Favourites> Library")
        {
            Until("== Sign in ==");
            Do("type emailEntry " + email);
            Do("type confirmEmailEntry " + email);
            Do("tap loginButton");
            return Until(expect);
        }

        public string File(string name) =>
            Path.Combine(Storage, "Android", "data", "com.contoso.readit", "files", "Download", name);

        // The download shows as done once its stream opens; the file is written and closed after.
        public void UntilSaved(string name, long length)
        {
            // A missing file or a file still being written throws an IOException or one of its
            // subtypes, which counts as not yet; the wait gives up after 10000 ms.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try
                {
                    using var file = System.IO.File.OpenRead(File(name));
                    return file.Length == length;
                }
                catch (IOException)
                {
                    return false;
                }
            }, 10000), name + " was not saved");
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server?.Dispose();
            foreach (var storage in _storages)
                if (Directory.Exists(storage))
                    Directory.Delete(storage, true);
            // This check comes last, so the folders are deleted even when it fails.
            Assert.DoesNotContain(Phone.Notices, notice => notice.StartsWith("CRASH"));
        }
    }
}
