/*
 * Checks single rules of the app in isolation, mostly by running calls inside app.Phone.Run once
 * the sign-in page shows. Catalogues are built with NewCatalog from the same fields the server's
 * summary sends. Other tests drive the screen through error paths: an unknown user, a catalogue
 * that fails and a server that is gone. Service is also called directly, against a WebService with
 * right or wrong credentials and against a listener that never answers, and PlaybackState is fed a
 * fixed player. Tuples let several fields of one result be compared in one assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using Plugin.SimpleAudioPlayer;
using readit.Data;
using readit.Model;
using Server;
using Xunit;

namespace readit.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a catalogue from the id, purchased and device fields that the server's Summary
        /// sends, with an empty key object; device is one of ok, other or none.
        /// </summary>
        static Catalog NewCatalog(string id, bool purchased, string device) =>
            new Catalog(JObject.FromObject(new { id, purchased, device, key = new { } }));

        [Fact]
        public void AnUnknownUserIsWarnedThenSeesEmptyListsAndNoKeys()
        {
            using var app = new LaunchedApp();
            // The server answers error 1 for an e-mail not in users.json; the app is expected to
            // show the new-user alert, then open the tabs with nothing in them.
            app.SignIn("zoe@example.com", "alert: New user: No key is linked to this e-mail yet. [OK]");
            app.Do("ok");
            Assert.Contains("label emptyLabel: No favourites yet.", app.Until("tabs:"));
            Assert.Contains("label emptyLabel: Your library is empty.", app.Do("tab 1"));
            app.Do("tap Settings");
            Assert.Contains("label: No keys", app.Until("== Settings =="));
        }

        [Fact]
        public void SignInStaysOnTheLoginPageWhenACatalogueOrTheServerFails()
        {
            using var app = new LaunchedApp();
            // Loading lieder is expected to fail (the server sends error 4 for a catalogue without
            // an items array), and the login page must stay usable.
            app.Server.Purchase("anna@example.com", "lieder");
            app.SignIn("anna@example.com", "alert: Unknown error: Could not load catalog 'lieder' [OK]");
            app.Do("ok");
            Assert.Contains("button loginButton: [Sign in]\n", app.Until("== Sign in =="));

            // With the server closed the request cannot connect, and only the generic error alert
            // is expected.
            app.Server.Dispose();
            app.Do("tap loginButton");
            app.Until("alert: Error: Something went wrong, please try again. [OK]");
            app.Do("ok");
            Assert.Contains("button loginButton: [Sign in]\n", app.Until("== Sign in =="));
        }

        [Fact]
        public void TheDefaultCatalogueKeepsALinkedPreferenceElseTakesTheLastLinked()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            app.Phone.Run(() =>
            {
                // A preference for a, which is linked (ok), is kept. A preference for b (other) is
                // replaced by c, the last ok catalogue, because d has no device and e is not
                // purchased. With only b left, nothing is linked and b stays.
                AppConfig.UserCatalogs = new List<Catalog> { NewCatalog("a", true, "ok"), NewCatalog("b", true, "other"), NewCatalog("c", true, "ok"), NewCatalog("d", true, "none"), NewCatalog("e", false, "ok") };
                AppConfig.UserPreferredCatalog = "a";
                AppConfig.SelectDefaultCatalog();
                Assert.Equal("a", AppConfig.UserPreferredCatalog);
                AppConfig.UserPreferredCatalog = "b";
                AppConfig.SelectDefaultCatalog();
                Assert.Equal("c", AppConfig.UserPreferredCatalog);
                AppConfig.UserCatalogs.RemoveAll(c => c.Id != "b");
                AppConfig.UserPreferredCatalog = "b";
                AppConfig.SelectDefaultCatalog();
                Assert.Equal("b", AppConfig.UserPreferredCatalog);
            });
        }

        [Fact]
        public void FavouritesAreStoredAndRemovedOneCopyAtATime()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            app.Phone.Run(() =>
            {
                // Adding m2 twice and removing it once is expected to leave one m2; clearing the
                // list and reloading shows what was stored.
                var item = new CatalogItem { Id = "m2" };
                AppConfig.AddToFavourite(item);
                AppConfig.AddToFavourite(item);
                AppConfig.AddToFavourite(new CatalogItem { Id = "m3" });
                AppConfig.RemoveFavourite(item);
                AppConfig.UserFavourites = null;
                AppConfig.LoadFavourites();
                Assert.Equal(new[] { "m2", "m3" }, AppConfig.UserFavourites);
            });
        }

        [Fact]
        public void APopulatedCatalogueMarksIconsDownloadsAndFavourites()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            // A one-byte file makes item b count as downloaded: b.mp3 with language en maps to
            // en_b.mp3, while item a, in French, maps to b.mp3, which does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(app.File("x")));
            File.WriteAllBytes(app.File("en_b.mp3"), new byte[1]);
            app.Phone.Run(() =>
            {
                AppConfig.UserFavourites = new List<string> { "b" };
                var catalog = NewCatalog("c", true, "ok");
                catalog.PopulateCatalog(JObject.Parse(@"{ version: '2', items: [
                    { id: 'a', type: 'DICTATION', language: 'fr', title: 'A', file: 'b.mp3' },
                    { id: 'b', type: 'SOUNDS', language: 'en', title: 'B', file: 'b.mp3' } ] }"));
                var items = catalog.Data.Items;
                // Titles are expected to gain a sign for their type: ✎ for DICTATION, ♫ for
                // SOUNDS.
                Assert.Equal(("✎ A", DownloadState.NOT_DOWNLOADED, false, true), (items[0].Title, items[0].FileState, items[0].IsFavourite, items[0].IsNotFavourite));
                Assert.Equal(("♫ B", DownloadState.DOWNLOADED, true, false), (items[1].Title, items[1].FileState, items[1].IsFavourite, items[1].IsNotFavourite));
            });
        }

        [Fact]
        public void DownloadedFilesArePrefixedWithTheLanguageButFrenchAndStayOneSegment()
        {
            using var app = new LaunchedApp();
            // French files keep their name; other languages get the code and an underscore in
            // front, and a slash becomes %2F so the file stays directly in the Download folder.
            Assert.Equal(app.File("Après un rêve.mp3"), DownloadManager.GetItemFileLocalPath(new CatalogItem { Language = "fr", File = "Après un rêve.mp3" }));
            Assert.Equal(app.File("en_songs%2Fvagabond.mp3"), DownloadManager.GetItemFileLocalPath(new CatalogItem { Language = "en", File = "songs/vagabond.mp3" }));
        }

        [Fact]
        public void LocalesFallBackToThePathAndPreferTheSavedLocale()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            app.Phone.Run(() =>
            {
                // Texts exist only for de and it; with no saved appLocale German is expected, and
                // a missing key comes back as its path in brackets.
                var texts = JObject.Parse("{ de: { a: { b: 'Hallo' } }, it: { a: { b: 'Ciao' } } }");
                Xamarin.Forms.Application.Current.Properties.Remove("appLocale");
                Locales.Init(texts);
                Assert.Equal("Hallo", Locales.GetTranslation("a.b"));
                Assert.Equal("[a.c]", Locales.GetTranslation("a.c"));
                Xamarin.Forms.Application.Current.Properties["appLocale"] = "it";
                Locales.Init(texts);
                Assert.Equal("Ciao", Locales.GetTranslation("a.b"));
            });
        }

        [Fact]
        public async Task ServiceGivesTheErrorFieldOrMinusOneWhenTheRequestFails()
        {
            using (var server = new WebService())
            {
                server.Start();
                // Error 1 is what the server sends for an e-mail outside users.json, and Service
                // is expected to pass it on as ErrorCode.
                Assert.Equal(1, (await new Service().LoginUser("zoe@example.com")).ErrorCode);
            }
            // Credentials that differ from Constants make the server answer 401 with an empty
            // body; Service is expected to give -1 and the status text under the key repsonse.
            using (var server = new WebService("someone", "else"))
            {
                server.Start();
                var response = await new Service().GetLocales();
                Assert.Equal((-1, "Unauthorized"), (response.ErrorCode, (string)response.Data["repsonse"]));
            }
            // With no server listening the connection fails, and ErrorCode is -1 here too.
            Assert.Equal(-1, (await new Service().GetLocales()).ErrorCode);

            // A server that takes the requests and never answers: the client gives up after its timeout.
            using var silent = System.Net.Sockets.TcpListener.Create(5180);
            silent.Start();
            var service = new Service();
            var item = new CatalogItem { File = "vagabond.mp3" };
            // GetLocales starts before DownloadItem and is awaited after it, so both requests wait
            // on the silent listener at the same time; the item is expected back at
            // NOT_DOWNLOADED.
            var locales = service.GetLocales();
            Assert.Null(await service.DownloadItem("melodies", item));
            Assert.Equal((-1, DownloadState.NOT_DOWNLOADED), ((await locales).ErrorCode, item.FileState));
        }

        [Fact]
        public void FlurryMediatorSendsItsKnownEventsWithTheEmailOnly()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            app.Phone.Run(() =>
            {
                AppConfig.UserEmail = "zoe@example.com";
                FlurryMediator.HasLoggedIn();
            });
            // Only the last notice is checked, and it must hold the e-mail and no other field.
            Assert.Equal("analytics: event Login successed {userEmail: zoe@example.com}", app.Phone.Notices.Last());
        }

        [Fact]
        public void PlaybackStateShowsMinutesAndSecondsOfThePlayer()
        {
            var state = new PlaybackState();
            state.UpdatePlaybackState(new FixedPlayer());
            // 125.7 s shows as 2:05, with the fraction dropped, and 3725 s as 62:05 (62 × 60 + 5),
            // so minutes are not folded into hours.
            Assert.Equal(("2:05 / 62:05", true, false), (state.ProgressText, state.IsPlaying, state.IsNotPlaying));
        }

        /// <summary>
        /// Reports fixed IsPlaying, position and duration values, and every other member throws, so
        /// the test fails if UpdatePlaybackState calls any of them.
        /// </summary>
        sealed class FixedPlayer : ISimpleAudioPlayer
        {
            public bool IsPlaying => true;
            public double CurrentPosition => 125.7;
            public double Duration => 3725;
            public void Load(Stream audioStream) => throw new NotSupportedException();
            public void Play() => throw new NotSupportedException();
            public void Pause() => throw new NotSupportedException();
            public void Stop() => throw new NotSupportedException();
            public void Seek(double position) => throw new NotSupportedException();
        }
    }
}
