/*
 * Builds catalog models from JSON in two stages. The constructor reads summary fields and the key.
 * PopulateCatalog later deserializes the full item list into Data, then marks each item with its
 * download state and favourite flag and prefixes its title with a localized type icon. CatalogKey
 * copies key fields as raw strings, and CatalogVO is the deserialization target.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace readit.Model
{
	public class Catalog
	{
		public string Id { get; set; }

		public bool Purchased { get; set; }

		public string DeviceLinked { get; set; }

		public CatalogKey Key { get; set; }

		public CatalogVO Data { get; set; } 

		public Catalog(JToken data)
		{
			Id = (string)data["id"];
			// A missing or null "purchased" value makes this bool cast throw, while the string
			// casts around it just yield null.
			Purchased = (bool)data["purchased"];
			DeviceLinked = (string)data["device"];
			Key = new CatalogKey(data["key"]);
		}

		/// <summary>
		/// Populates the catalog with full data.
		/// </summary>
		/// <param name="data">Data.</param>
		public void PopulateCatalog(JToken data)
		{
			Data = data.ToObject<CatalogVO>();

			// Data.Items must be non-null here; the item list is rebuilt from the token on every
			// call.
			foreach (CatalogItem i in Data.Items)
			{
				i.FileState = DownloadManager.IsItemDownloaded(i) ? DownloadState.DOWNLOADED : DownloadState.NOT_DOWNLOADED;

				if (AppConfig.UserFavourites != null && AppConfig.UserFavourites.Contains(i.Id))
				{
					i.IsFavourite = true;
				}

				var icon = Locales.GetTranslation("media_icons.audio");

				switch (i.Type)
				{
					case MediaType.VIDEO:
						icon = Locales.GetTranslation("media_icons.video");
						break;
					case MediaType.AUDIO:
						icon = Locales.GetTranslation("media_icons.audio");
						break;
					case MediaType.SOUNDS:
						icon = Locales.GetTranslation("media_icons.sounds");
						break;
					case MediaType.DICTATION:
						icon = Locales.GetTranslation("media_icons.dictation");
						break;
					case MediaType.IPA_LETTER:
						icon = Locales.GetTranslation("media_icons.ipa_letter");
						break;
					// Types not listed above get no icon, so their titles stay unchanged.
					default:
						icon = "";
						break;
				}
				
				// For example, a VIDEO item titled "Lesson" becomes the video icon text followed
				// by "Lesson".
				i.Title = icon + i.Title;
			}
		}
	}

	public class CatalogKey
	{
		public CatalogKey(JToken data)
		{
			Id = (string)data["id_key"];
			Catalogs = (string)data["catalogs"];
			IdBuyer = (string)data["id_buyer"];
			PurchasedDate = (string)data["k_date"];
			ExpiredIn = (string)data["expire_in"];
			LockState= (string)data["lock_state"];
		}

		public string Id { get; set; }

		public string Catalogs { get; set; }

		public string IdBuyer { get; set; }

		public string PurchasedDate { get; set; }

		public string ExpiredIn { get; set; }

		public string LockState { get; set; }
	}

	public class CatalogVO
	{
		public string Version { get; set; }

		public List<CatalogItem> Items { get; set; }

		public CatalogVO() { }
	}
}
