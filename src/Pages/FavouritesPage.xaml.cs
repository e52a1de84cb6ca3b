/*
 * Lists the favourite items of the preferred catalog, filtered by a search box, and lets the user
 * download or play each one. Every list change goes through GetCatalogItems, which builds a fresh
 * collection from the catalog that is then assigned as the list's ItemsSource. Audio plays through
 * the shared player from PlayerManager, shown in an inline control bar with a position slider;
 * video opens a separate page and hides that bar. The slider and the player stay in step both
 * ways: PlayerManager.Updated writes the player position into the slider, and moving the slider
 * seeks the player.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Plugin.SimpleAudioPlayer;
using readit.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace readit.Pages
{
    public partial class FavouritesPage : ContentPage
    {
        /// <summary>
        /// Replaced on every GetCatalogItems call; it holds the last list handed to the view.
        /// </summary>
        ObservableCollection<CatalogItem> _obsItems;
        /// <summary>
        /// Last search text, reused when a tap rebuilds the list so the filter stays applied.
        /// </summary>
        private string _currentSearch;

        private ISimpleAudioPlayer _player;

        public FavouritesPage()
        {
            InitializeComponent();

            SetTranslations();
            _player = PlayerManager.GetPlayer();
            playerControls.IsVisible = false;
            playerControls.BackgroundColor = Color.FromHex("#2196f3");
            sliderPosition.ValueChanged += SliderPostionValueChanged;
            // Each status update from the player manager moves the slider to the current playback
            // position.
            PlayerManager.Updated += OnPlaybackStatusChanged;
            listView.ItemsSource = GetCatalogItems();
            FlurryMediator.TagPage("Favourites");
        }

        void SetTranslations()
        {
            search.Placeholder = Locales.GetTranslation("search.default");
            emptyLabel.Text = Locales.GetTranslation("favourites.empty_list");
        }
        
        void OnPlaybackStatusChanged(object sender, EventArgs e)
        {
            sliderPosition.Maximum = _player.Duration;
                        
            // The handler is detached while the value is written, so this update does not fire a
            // Seek back to the position just read.
            sliderPosition.ValueChanged -= SliderPostionValueChanged;
            sliderPosition.Value = _player.CurrentPosition;
            sliderPosition.ValueChanged += SliderPostionValueChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var collection = GetCatalogItems();
            listView.ItemsSource = collection;
            // Exactly one of the list and the empty label is shown, depending on whether any
            // favourite was found.
            var visible = collection.Count > 0; 
            listView.IsVisible = visible;
            emptyLabel.IsVisible = !visible;
        }

        ObservableCollection<CatalogItem> GetCatalogItems(string searchText = null)
        {
            _obsItems = new ObservableCollection<CatalogItem>();
            var catalog = AppConfig.GetPreferredCatalog();
            // A missing catalog or catalog data yields an empty list, which shows the empty label.
            if (catalog == null || catalog.Data == null) {
                return _obsItems;
            }
            var items = catalog.Data.Items;
            
            // An empty or whitespace search returns every favourite in catalog order.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                foreach (var item in items)
                {
                    if (item.IsFavourite)
                    {
                        _obsItems.Add(item);
                    }
                }

                return _obsItems;
            }

            // Both sides are lowered and stripped of marks, so the match ignores case and accents.
            // A null Title, Composer, Author or Cycle matches nothing.
            var cleanSearch = RemoveDiacritics(searchText).ToLower();
            // The text filter runs first and the favourite check second, so a search for "eve"
            // lists an item titled "Éveil" only if it is also a favourite: "Éveil" becomes
            // "éveil", then "eveil", which contains "eve".
            foreach (var item in items.Where(i =>
                RemoveDiacritics((i.Title ?? "").ToLower()).Contains(cleanSearch) ||
                RemoveDiacritics((i.Composer ?? "").ToLower()).Contains(cleanSearch) ||
                RemoveDiacritics((i.Author ?? "").ToLower()).Contains(cleanSearch) ||
                RemoveDiacritics((i.Cycle ?? "").ToLower()).Contains(cleanSearch)).ToList())
            {
                if (item.IsFavourite)
                {
                    _obsItems.Add(item);
                }
            }
            return _obsItems;
        }

        string RemoveDiacritics(string s)
        {
            // FormD splits an accented letter into its base letter plus a combining mark, so "é"
            // becomes "e" followed by U+0301, and the loop below drops the mark.
            var normalizedString = s.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                char c = normalizedString[i];
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }

            return sb.ToString();
        }
        
        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _currentSearch = e.NewTextValue;
            listView.ItemsSource = GetCatalogItems(_currentSearch);
        }
        
        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            var item = e.Item as CatalogItem;
            // Reassigning ItemsSource makes the row redraw with its new expanded state, and the
            // current search is kept.
            item.FavExpanded = !item.FavExpanded;
            listView.ItemsSource = GetCatalogItems(_currentSearch);
        }

        void Download_Clicked(object sender, EventArgs e)
        {
            var item = ((Button)sender).CommandParameter as CatalogItem;
            DownloadTrack(item);
        }
        
        void Play_Clicked(object sender, EventArgs e)
        {
            var item = ((Button)sender).CommandParameter as CatalogItem;
            // The title goes into the control bar; for a video that bar is hidden again in
            // PlayTrack.
            trackName.Text = item.Title;
            PlayTrack(item);
        }
        
        void DownloadTrack(CatalogItem item)
        {
            DownloadManager.DownloadFile(item);
            FlurryMediator.TagAction("click download", item.Title);
        }
        
        void PlayTrack(CatalogItem item)
        {
            // A video stops any playing audio and hides the bar before opening its own player
            // page.
            if (item.Type == MediaType.VIDEO)
            {
                PlayerManager.StopItem();
                playerControls.IsVisible = false;
                this.Navigation.PushAsync(new VideoPlayerPage(item));
            }
            else
            {
                PlayerManager.PlayItem(item);
                playerControls.IsVisible = true;
            }
            FlurryMediator.TagAction("click play", item.Title);
        }

        void SliderPostionValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // A slider value equal to the track duration triggers no seek; any other value moves
            // the player there.
            if (sliderPosition.Value != _player.Duration)
            {
                _player.Seek(sliderPosition.Value);
            }
        }
        
        void PauseBtn_OnClicked(object sender, EventArgs e)
        {
            PlayerManager.Pause();
        }

        void PlayBtn_OnClicked(object sender, EventArgs e)
        {
            PlayerManager.Play();
        }
    }
}
