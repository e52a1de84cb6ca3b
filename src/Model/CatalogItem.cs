/*
 * Holds one catalog entry's metadata together with UI state: the favourite flag, expansion flags
 * for two views, and download state. It raises PropertyChanged for Title, IsFavourite,
 * IsNotFavourite, FavExpanded, LibExpanded and FileState so bindings refresh. The other properties
 * change silently.
 */
using System.ComponentModel;

namespace readit.Model
{
	public class CatalogItem : INotifyPropertyChanged
	{
		private string title;
		private bool isFavourite;
		private bool favExpanded;
		private bool libExpanded;
		private DownloadState fileState;

		public string Id { get; set; }
		public string Language { get; set; }

		public MediaType Type { get; set; }
		public string Title { 
			get => title;
			set
			{
				title = value;
				OnPropertyChanged(this, "Title");
			}
		}
		public bool IsFavourite
		{
			get => isFavourite;
			set
			{
				isFavourite = value;
				// IsNotFavourite is kept as the inverse here, and both names are announced, so
				// bindings to either side refresh together.
				IsNotFavourite = !value;
				OnPropertyChanged(this, "IsFavourite");
				OnPropertyChanged(this, "IsNotFavourite");
			}
		}
		public bool FavExpanded
		{
			get => favExpanded;
			set
			{
				favExpanded = value;
				OnPropertyChanged(this, "FavExpanded");
			}
		}
		public bool LibExpanded 
		{
			get => libExpanded;
			set
			{
				libExpanded = value;
				OnPropertyChanged(this, "LibExpanded");
			}
		}

		public DownloadState FileState
		{
			get => fileState;
			set
			{
				fileState = value;
				OnPropertyChanged(this, "FileState");
			}
		}


		public bool IsNotFavourite { get; set; }

		public string Cycle { get; set; }
		public string Composer { get; set; }
		public string Author { get; set; }
		public string File { get;  set; }

        public CatalogItem()
        {
			// Going through the setter makes IsNotFavourite start true; left at their defaults,
			// both flags would be false.
			IsFavourite = false;

        }

        private void OnPropertyChanged(object sender, string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
