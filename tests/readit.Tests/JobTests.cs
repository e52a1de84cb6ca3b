/*
 * Each test drives the whole app through LaunchedApp for one user job. It sends screen commands
 * such as type, tap, tab, pick, back, home and open, then waits for text on the rendered screen.
 * Every test builds its own LaunchedApp, so each has a fresh storage folder and, unless started
 * without one, its own server. Keys are created with WebService.Purchase before signing in,
 * because the server's login call binds keys that no device holds yet to the device that signs in.
 * Calling Start() again acts as a new process over the same storage, so the checks after it show
 * what the app kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using readit.Model;
using Xunit;

namespace readit.Tests
{
    /// <summary>
    /// One test a job of the app, each done as the user does it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The e-mail most tests sign in with; login succeeds only if it is listed in the server's
        /// users.json, since user_loginv2.php answers error 1 for any other e-mail.
        /// </summary>
        const string Anna = "anna@example.com";

        [Fact]
        public void StartRetriesWhileTheServerIsDownThenOpensTheLogin()
        {
            using var app = new LaunchedApp(serverUp: false);
            app.Until("alert: Error loading config");
            app.Do("ok");
            // The alert coming back after ok shows that the app retried and failed again; the
            // server is started before the second ok, so the next retry reaches it and the login
            // page follows.
            app.Until("alert: Error loading config");
            app.StartServer();
            app.Do("ok");

            var screen = app.Until("== Sign in ==");
            Assert.Contains("label appName: ReadIt v1.0", screen);
            Assert.Contains("(Confirm e-mail)", screen);
        }

        [Fact]
        public void LoginFormEnablesTheButtonForTwoEqualValidAddressesAndKeepsTheEmail()
        {
            using var app = new LaunchedApp();
            var screen = app.Until("== Sign in ==");
            Assert.Contains("button loginButton: [Sign in] disabled", screen);
            Assert.DoesNotContain("not valid", screen);

            // A partial address in the first field is expected to bring up the error label, which
            // the untouched form did not show.
            screen = app.Do("type emailEntry anna@example");
            Assert.Contains("label errorLabel: The e-mails are not valid or don't match.", screen);
            app.Do("type emailEntry " + Anna);
            // A confirmation that differs only in case still leaves the button disabled, so the
            // two fields are expected to match exactly, case included.
            screen = app.Do("type confirmEmailEntry ANNA@example.com");
            Assert.Contains("button loginButton: [Sign in] disabled", screen);
            screen = app.Do("type confirmEmailEntry " + Anna);
            // The trailing newline makes sure nothing, such as disabled, follows the button label.
            Assert.Contains("button loginButton: [Sign in]\n", screen);
            Assert.DoesNotContain("not valid", screen);

            app.Do("tap loginButton");
            app.Until("tabs:");
            // Start() with no argument reuses the last storage folder, so the form is expected to
            // come back filled with the saved e-mail.
            app.Start();
            screen = app.Until("== Sign in ==");
            Assert.Contains("entry emailEntry: \"anna@example.com\"", screen);
            Assert.Contains("entry confirmEmailEntry: \"anna@example.com\"", screen);
        }

        [Fact]
        public void SignInDownloadsTheLinkedCataloguesAndOpensTheMainView()
        {
            using var app = new LaunchedApp();
            app.Server.Purchase(Anna, "diction");
            app.Server.Purchase(Anna, "melodies");

            var screen = app.SignIn(Anna);
            Assert.Contains("== ReadIt v1.0 ==", screen);
            Assert.Contains("toolbar: [Settings]", screen);
            // No preference was saved yet, so the default is expected to be the last linked
            // catalogue, as RuleTests checks; both keys are linked and diction comes after
            // melodies.
            Assert.Equal("diction", AppConfig.UserPreferredCatalog);
            // The Where keeps only catalogues whose data was downloaded, and the expected order is
            // the order in which the server lists them.
            Assert.Equal(new[] { "melodies", "diction" }, AppConfig.UserCatalogs.Where(c => c.Data != null).Select(c => c.Id));
            Assert.Contains("row 0: ♪ Caro mio ben | Composer: Tommaso Giordani | [icon_tab_fav.png]", app.Do("tab 1"));
        }

        [Fact]
        public void ObtainKeyShowsTheEmailAndDeviceAndOpensTheShopAndTheMail()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            // The key page is reachable before sign-in too; back returns to the login page so the
            // test can sign in and reach it again from Settings.
            app.Do("tap noKeyBtn");
            app.Until("== Obtain a key ==");
            app.Do("back");
            app.SignIn(Anna);
            app.Do("tap Settings");
            app.Do("tap buyBtn");

            var screen = app.Until("== Obtain a key ==");
            Assert.Contains("label detailsEmail: E-mail: anna@example.com", screen);
            // The shown device id must equal what PhysicalDevice.GenerateUDID() returns on this
            // phone.
            Assert.Contains("label detailsEmailID: Device ID: " + PhysicalDevice.GenerateUDID(), screen);
            app.Do("tap visitBtn");
            app.Do("tap emailBtn");
            // Taps that open links show up only as open URI notices on the phone; the Where keeps
            // just those, in tap order.
            Assert.Equal(new[] { "open URI https://readit.example.com/shop", "open URI mailto:support@readit.example.com?subject=Contoso ReadIt support" },
                app.Phone.Notices.Where(n => n.StartsWith("open URI")));
        }

        [Fact]
        public void LibraryListsSearchesExpandsAndKeepsFavourites()
        {
            using var app = new LaunchedApp();
            app.Server.Purchase(Anna, "melodies");
            app.SignIn(Anna);

            var screen = app.Do("tab 1");
            Assert.Contains("row 0: ▶ Clair de lune | Composer: Claude Debussy | [icon_tab_fav.png]", screen);
            Assert.Contains("row 5: ə La voyelle [y] | Composer: Reynaldo Hahn | [icon_tab_fav.png]", screen);
            // Searches typed in capitals, and later one with an accented letter, are expected to
            // match, so the filter is expected to ignore case and accents; BOURGET is not in the
            // matching row's title, so other fields are searched as well.
            screen = app.Do("type search APRES");
            Assert.Contains("row 0: ♪ Après un rêve", screen);
            Assert.DoesNotContain("row 1", screen);
            Assert.Contains("row 0: ♪ Beau soir", app.Do("type search BOURGET"));
            app.Do("type search TRÁVEL");
            // Tapping a row expands it to show author and cycle, while a second index, as in tap
            // listView 0 0, taps the row's icon.
            screen = app.Do("tap listView 0");
            Assert.Contains("row 0: ♪ The Vagabond | Composer: Ralph Vaughan Williams | Author: Robert Louis Stevenson | Cycle: Songs of Travel | [icon_tab_fav.png]", screen);
            Assert.Contains("[icon_fav_on.png]", app.Do("tap listView 0 0"));

            // After a restart and a new sign-in the favourite is expected to persist; the search
            // was not kept, so the whole list shows again.
            app.Start();
            app.SignIn(Anna);
            Assert.Contains("row 2: ♪ The Vagabond | Composer: Ralph Vaughan Williams | [icon_fav_on.png]", app.Do("tab 1"));
            app.Do("tap listView 2 0");
            // Tapping the icon of a favourite again removes it, and nothing else was added, so
            // UserFavourites ends up empty.
            Assert.Empty(AppConfig.UserFavourites);
        }

        [Fact]
        public void FavouritesSearchAndDownloadTracksUnderTheLanguageRule()
        {
            using var app = new LaunchedApp();
            app.Server.Purchase(Anna, "melodies");
            Assert.Contains("label emptyLabel: No favourites yet.", app.SignIn(Anna));
            app.Do("tab 1");
            // Library rows 2 and 3 become favourites and are expected as rows 0 and 1 on tab 0, in
            // that order.
            app.Do("tap listView 2 0");
            app.Do("tap listView 3 0");

            var screen = app.Do("tab 0");
            Assert.Contains("row 0: ♪ The Vagabond | Composer: Ralph Vaughan Williams | [icon_download.png]", screen);
            Assert.Contains("row 1: ♫ Der Lindenbaum | Composer: Franz Schubert | [icon_download.png]", screen);
            var states = new List<DownloadState>();
            // Every FileState change is recorded, so the exact order of download states can be
            // compared below.
            foreach (var item in AppConfig.GetPreferredCatalog().Data.Items)
                item.PropertyChanged += (sender, e) => states.Add(((CatalogItem)sender).FileState);
            app.Do("tap listView 0 0");
            app.Until("row 0: ♪ The Vagabond | Composer: Ralph Vaughan Williams | [icon_play.png]");
            // The saved name carries the en_ prefix taken from the item's language; 48000 is the
            // byte count the saved file must reach.
            app.UntilSaved("en_vagabond.mp3", 48000);
            // The second track's download is expected to fail and return to the download icon,
            // giving DOWNLOADING and then NOT_DOWNLOADED.
            app.Do("tap listView 1 0");
            app.Until("row 1: ♫ Der Lindenbaum | Composer: Franz Schubert | [icon_download.png]");
            Assert.Equal(new[] { DownloadState.DOWNLOADING, DownloadState.DOWNLOADED, DownloadState.DOWNLOADING, DownloadState.NOT_DOWNLOADED }, states);

            // Searching on the favourites tab is expected to narrow the list to the matching row
            // only.
            app.Do("type search LINDEN");
            screen = app.Do("tap listView 0");
            Assert.Contains("row 0: ♫ Der Lindenbaum | Composer: Franz Schubert | Author: Wilhelm Müller | Cycle: Winterreise | [icon_download.png]", screen);
            Assert.DoesNotContain("Vagabond", screen);
            // Both outcomes are expected as analytics events, each carrying the user's e-mail and
            // the track title.
            Assert.Contains("analytics: event Track downloaded {userEmail: anna@example.com, trackName: ♪ The Vagabond}", app.Phone.Notices);
            Assert.Contains("analytics: event Track download failed {userEmail: anna@example.com, trackName: ♫ Der Lindenbaum}", app.Phone.Notices);
        }

        [Fact]
        public void PlaybackShowsProgressPausesSeeksAndVideoOpensItsPage()
        {
            using var app = new LaunchedApp();
            app.Server.Purchase(Anna, "melodies");
            app.SignIn(Anna);
            app.Do("tab 1");
            app.Do("tap listView 0 0");
            app.Do("tap listView 1 0");
            app.Do("tab 0");
            // Both favourites are downloaded; the first row is a video (▶) and the second is
            // audio.
            app.Do("tap listView 0 0");
            app.Do("tap listView 1 0");
            app.Until("row 1: ♪ Après un rêve | Composer: Gabriel Fauré | [icon_play.png]");
            // 80000 is the byte count the saved audio file must reach before playback is tried.
            app.UntilSaved("apres_un_reve.mp3", 80000);

            // Tapping the play icon starts playback; 0:05 in the progress label means the track is
            // expected to last five seconds.
            app.Do("tap listView 1 0");
            var screen = app.Until("label progressLabel: 0:00 / 0:05");
            Assert.Contains("label trackName: ♪ Après un rêve", screen);
            Assert.Contains("button pauseBtn: [Pause]", screen);
            app.Do("tap pauseBtn");
            app.Until("button playBtn: [Play]");
            // The slider position is checked directly on the shared player, so the seek must reach
            // it.
            app.Do("slide sliderPosition 3");
            Assert.Equal(3, PlayerManager.GetPlayer().CurrentPosition);
            app.Do("tap playBtn");
            app.Until("button pauseBtn: [Pause]");

            // Tapping the video's row is expected to open the video player on the saved file and
            // leave the audio player stopped.
            app.Until("row 0: ▶ Clair de lune | Composer: Claude Debussy | [icon_play.png]");
            app.Do("tap listView 0 0");
            app.Until("videoplayer videoPlayer: " + app.File("clair_de_lune.mp4"));
            Assert.False(PlayerManager.GetPlayer().IsPlaying);
        }

        [Fact]
        public void SettingsShowsTheKeysSwitchesTheCatalogueAndLogsOut()
        {
            using var app = new LaunchedApp();
            app.Server.Purchase(Anna, "melodies");
            app.Server.Purchase(Anna, "diction");
            app.SignIn(Anna);
            app.Do("tab 1");
            app.Do("tap listView 0 0");
            app.Do("tab 0");
            app.Do("tap listView 0 0");
            // The it_ prefix comes from the item's language; with both keys linked the preferred
            // catalogue is diction, so its first item is the one downloaded.
            app.UntilSaved("it_caro_mio_ben.mp3", 32000);
            app.Until("[icon_play.png]");
            app.Do("tap listView 0 0");
            app.Do("tap Settings");

            var screen = app.Until("== Settings ==");
            // The dates are formatted the way WebService.Purchase formats them, in UTC, so they
            // agree unless the UTC date changes during the test.
            Assert.Contains("label: Catalogue melodies\nlabel: Bought on " + DateTime.UtcNow.ToString("yyyy-MM-dd") + "\nlabel: Expires on " + DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd"), screen);
            // The picker text shows the selected catalogue, then the options in list order; pick 0
            // chooses melodies, whose first row is then the video.
            Assert.Contains("picker languagePicker: Catalogue diction of Catalogue melodies / Catalogue diction", screen);
            app.Do("pick languagePicker 0");
            app.Do("back");
            Assert.Contains("row 0: ▶ Clair de lune", app.Do("tab 1"));

            app.Do("tap Settings");
            app.Do("tap contactBtn");
            Assert.Contains("open URI mailto:support@readit.example.com?subject=Acme ReadIt support", app.Phone.Notices);
            // Playback started earlier is expected to keep running in Settings and to stop at
            // logout.
            Assert.True(PlayerManager.GetPlayer().IsPlaying);
            app.Do("tap logoutBtn");
            app.Until("== Sign in ==");
            Assert.False(PlayerManager.GetPlayer().IsPlaying);

            // A new empty storage is expected to send a different deviceID; the keys stay bound to
            // the first device, so the server's summary marks them other and Settings shows no
            // picker.
            app.Start(app.NewStorage());
            app.SignIn(Anna);
            app.Do("tap Settings");
            screen = app.Until("== Settings ==");
            Assert.Contains("label: Catalogue melodies\nlabel: Bought on " + DateTime.UtcNow.ToString("yyyy-MM-dd") + "\nlabel: Available on other device", screen);
            Assert.DoesNotContain("picker", screen);
        }

        [Fact]
        public void AnalyticsGetsTheEventsWithTheEmailAndSessionsFollowTheLifecycle()
        {
            using var app = new LaunchedApp();
            app.Server.Purchase(Anna, "melodies");
            app.SignIn(Anna);
            app.Do("tab 1");
            app.Do("tap listView 0 0");
            // Going home and opening again is expected to show up below as session end and session
            // start notices.
            app.Do("home");
            app.Do("open");

            // The whole ordered list is compared, so any extra, missing or reordered analytics
            // call fails the test; Substring(11) strips the 11 characters of "analytics: ".
            Assert.Equal(new[]
            {
                "init FLURRY_API_KEY_PLACEHOLDER",
                "init FLURRY_API_KEY_PLACEHOLDER",
                "event App started {}",
                "session start",
                "event Page viewed {page: Login}",
                "event Login successed {userEmail: anna@example.com}",
                "event Page viewed {userEmail: anna@example.com, page: Favourites}",
                "event Page viewed {userEmail: anna@example.com, page: Library}",
                "event User action {User Action: add to favourite, Details: ▶ Clair de lune, userEmail: anna@example.com}",
                "session end",
                "session end",
                "session start",
                "session start"
            }, app.Phone.Notices.Where(n => n.StartsWith("analytics: ")).Select(n => n.Substring(11)));
        }

        [Fact]
        public void SetLanguageSwitchesToAKnownLanguageAndKeepsItAcrossARestart()
        {
            using var app = new LaunchedApp();
            app.Until("== Sign in ==");
            // An unknown language code is expected to leave the English texts in place.
            app.Phone.Run(() => Locales.SetLanguage("xx"));
            Assert.Equal("Sign in", Locales.GetTranslation("login.page_title"));
            app.Phone.Run(() => Locales.SetLanguage("fr"));
            Assert.Equal("Connexion", Locales.GetTranslation("login.page_title"));

            // The chosen language is expected to survive a restart over the same storage, so the
            // login page opens in French.
            app.Start();
            Assert.Contains("button loginButton: [Se connecter] disabled", app.Until("== Connexion =="));
        }
    }
}
