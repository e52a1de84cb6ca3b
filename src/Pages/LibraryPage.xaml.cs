using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using readit.Model;
using readit.Pages;

namespace readit.Pages {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LibraryPage : ContentPage {
		private ObservableCollection<CatalogItem> _obsItems;
		private string _currentSearch;

		public LibraryPage () {
			InitializeComponent ();
			SetTranslations ();
			var items = GetCatalogItems ();
			listView.ItemsSource = items;

			// True when there are items, so the list shows and the empty label hides; with zero
			// items only the empty label is visible.
			var hasItems = items.Count > 0;
			listView.IsVisible = hasItems;
			emptyLabel.IsVisible = !hasItems;

			FlurryMediator.TagPage("Library");
		}

		private void SetTranslations() {
			search.Placeholder = Locales.GetTranslation ("search.default");
			emptyLabel.Text = Locales.GetTranslation ("library.empty_list");
		}

		protected override void OnAppearing () {
			base.OnAppearing ();
			// Rebuilt on every appearance so changes to the preferred catalogue made elsewhere
			// show up, filtered by the current search text.
			listView.ItemsSource = GetCatalogItems (_currentSearch);
		}

		private ObservableCollection<CatalogItem> GetCatalogItems(string searchText=null) {
			_obsItems = new ObservableCollection<CatalogItem> ();
			var catalog = AppConfig.GetPreferredCatalog();

			// No catalogue or no data yields an empty list rather than null.
			if (catalog == null || catalog.Data == null) { return _obsItems; }

			var items = catalog.Data.Items;
			if (String.IsNullOrWhiteSpace (searchText)) {
				foreach (var item in items) {
					_obsItems.Add (item);
				}
				return _obsItems;
			}

			// The query is stripped of accents and lowercased, and so is each field, so "e"
			// matches "é" and case is ignored. Each field is lowercased before stripping; a null
			// Title, Composer, Author or Cycle matches nothing.
			string cleanSearch = RemoveDiacritics (searchText).ToLower ();
			foreach (var item in items
				.Where (
					i => RemoveDiacritics((i.Title ?? "").ToLower ()).Contains (cleanSearch) ||
					RemoveDiacritics((i.Composer ?? "").ToLower()).Contains (cleanSearch) ||
					RemoveDiacritics((i.Author ?? "").ToLower()).Contains (cleanSearch) ||
					RemoveDiacritics((i.Cycle ?? "").ToLower()).Contains (cleanSearch)
				).ToList ()
			) {
				_obsItems.Add (item);
			}
			return _obsItems;
		}

		/// <summary>
		/// Removes the diacritics.
		/// Used to search without accents or characters different then the current language
		/// </summary>
		private string RemoveDiacritics(string s) {
			// FormD splits an accented letter into its base letter plus a combining mark, so
			// dropping NonSpacingMark keeps only the base letter: "é" becomes "e".
			string normalizedString = s.Normalize (NormalizationForm.FormD);
			StringBuilder stringBuilder = new StringBuilder ();
			for (int i = 0; i < normalizedString.Length; i++) {
				var c = normalizedString[i];
				var unicodeCategory = System.Globalization.CharUnicodeInfo.GetUnicodeCategory (c);
				if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark) {
					stringBuilder.Append (c);
				}
			}
			return stringBuilder.ToString ();
		}

		void Handle_TextChanged (object sender, TextChangedEventArgs e){
			_currentSearch = e.NewTextValue;
			listView.ItemsSource = GetCatalogItems (_currentSearch);
		}

		void Handle_ItemTapped (object sender, ItemTappedEventArgs e){
			if (e.Item == null ) return;
			var item = e.Item as CatalogItem;
			// The item is toggled before the list is rebuilt so the Author and Cycle rows bound to
			// LibExpanded are redrawn, keeping the current search filter.
			item.LibExpanded = !item.LibExpanded;
			listView.ItemsSource = GetCatalogItems (_currentSearch);
		}

		void AddFavourite_Clicked (object sender, EventArgs e){
			var item = (sender as Button).CommandParameter as CatalogItem;

			item.IsFavourite = true;
			AppConfig.AddToFavourite (item);
			FlurryMediator.TagAction ("add to favourite", item.Title);
		}

		void RemoveFavourite_Clicked (object sender, EventArgs e){
			var item = (sender as Button).CommandParameter as CatalogItem;

			item.IsFavourite = false;
			AppConfig.RemoveFavourite (item);
			FlurryMediator.TagAction ("remove from favourite", item.Title);
		}
	}
}
