/*
 * Holds the signed-in user's settings in static fields and keeps them in step with the
 * Xamarin.Forms application properties store. Init restores the email, preferred catalog and
 * favourites, and SaveEmail, SavePreferredCatalog and the favourite methods write them back.
 * Catalogs come from server JSON through SaveUserCatalogs and are not written to the store.
 * SelectDefaultCatalog and AddCatalogItems need SaveUserCatalogs to have run first.
 */
using System;
using System.Collections.Generic;

using readit.Model;

using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace readit
{
    public static class AppConfig
    {
        public static string UserPreferredCatalog = "";
        public static string UserEmail = "";
        /// <summary>
        /// Null until SaveUserCatalogs fills it, and set back to null by Reset.
        /// </summary>
        public static List<Catalog> UserCatalogs;
        /// <summary>
        /// Holds item ids. LoadFavourites (through Init) or Reset must run before AddToFavourite or
        /// RemoveFavourite, which use it without a null check.
        /// </summary>
        public static List<string> UserFavourites;

        public static string AppVersion = "";

        public static void SetVersion(string version)
        {
            // A "v" is prefixed, so "1.2" becomes "v1.2".
            AppVersion = "v" + version;
        }

        public static void Init()
        {
            // A missing key leaves the empty-string default in place.
            if(Application.Current.Properties.ContainsKey("UserEmail"))
            {
                UserEmail = (string)Application.Current.Properties["UserEmail"];
            }
            if (Application.Current.Properties.ContainsKey("UserPreferredCatalog"))
            {
                UserPreferredCatalog = (string)Application.Current.Properties["UserPreferredCatalog"];
            }
            LoadFavourites();
        }

        public static void Reset()
        {
            UserPreferredCatalog = "";
            UserCatalogs = null;
            UserFavourites = new List<string>();
		}

        public static void SaveEmail(string email)
        {
            // The device UID is rebuilt from the email before anything else, so later GenerateUDID
            // calls are tied to this user on this device.
            PhysicalDevice.SetUID(email);
            if (Application.Current.Properties.ContainsKey("UserEmail"))
            {
                string lastEmail = (string)Application.Current.Properties["UserEmail"];
                // A new email clears the preferred catalog, the cached catalogs and the favourites
                // in memory. The stored preferred-catalog and favourites entries stay as they are
                // until they are next saved.
                if(lastEmail != email)
                {
                    Reset();
                }

            }
            UserEmail = email;
            Application.Current.Properties["UserEmail"] = email;
            // The returned task is not awaited, so the method returns before the store is written.
            Application.Current.SavePropertiesAsync();
        }

        public static void SavePreferredCatalog(string catalogId)
        {
            UserPreferredCatalog = catalogId;
            Application.Current.Properties["UserPreferredCatalog"] = catalogId;
            Application.Current.SavePropertiesAsync();
        }

        public static void SaveUserCatalogs(JObject json)
        {

            // Any earlier list is replaced entirely, and each element of the JSON's "catalogs"
            // array becomes one Catalog, so that array must be present.
            UserCatalogs = new List<Catalog>();

            foreach (var catalogJson in json.GetValue("catalogs"))
            {
                UserCatalogs.Add(new Catalog(catalogJson));
                Console.WriteLine("do ");
			}
        }

        public static void SelectDefaultCatalog()
        {
            // Throws if SaveUserCatalogs has not run, since UserCatalogs is still null.
            if (UserCatalogs.Count == 0)
            {
                return;
            }

            bool preferredCatFounded = false;
            Catalog lastPurchased = null;
            // The stored preference is kept only if that catalog is purchased and linked ("ok").
            // Otherwise the last other catalog in list order that passes both tests wins: with
            // preferred "A" unpurchased and B and C both purchased and linked, C is saved. If none
            // qualifies, the preference is left unchanged.
            foreach (var catalog in UserCatalogs)
            {
                if (catalog.Id == UserPreferredCatalog)
                {
                    if (catalog.Purchased && catalog.DeviceLinked == "ok")
                    {
                        preferredCatFounded = true;
                    }
                }
                else if (catalog.Purchased && catalog.DeviceLinked == "ok")
                {
                    lastPurchased = catalog;
                }
            }

            if (preferredCatFounded == false && lastPurchased != null)
            {

                SavePreferredCatalog(lastPurchased.Id);
            }
        }

        public static void AddCatalogItems(string catalogId, JObject json)
        {
            // Throws if no catalog has this id, because Find then returns null.
            UserCatalogs.Find(cat => cat.Id == catalogId).PopulateCatalog(json);
        }

        public static Catalog GetPreferredCatalog()
        {
            if (UserCatalogs != null)
            {
                // Returns null when no catalog matches the preferred id, including when that id is
                // empty.
                return UserCatalogs.Find(cat => cat.Id == UserPreferredCatalog);
            }
            return null;
		}

        public static void AddToFavourite(CatalogItem item)
        {
            // There is no duplicate check, so the same id can be added twice, and RemoveFavourite
            // then removes only the first copy.
            UserFavourites.Add(item.Id);
            SaveFavourites();
        }

        public static void RemoveFavourite(CatalogItem item)
        {
            if (UserFavourites.Contains(item.Id))
            {
                UserFavourites.Remove(item.Id);
            }
            SaveFavourites();
        }

        public static void SaveFavourites()
        {
            // The list is stored as a JSON string, which LoadFavourites parses back.
            string data = JsonConvert.SerializeObject(UserFavourites);

            Application.Current.Properties["UserFavourites"] = data;
            Application.Current.SavePropertiesAsync();

        }

        public static void LoadFavourites()
        {
            if(Application.Current.Properties.ContainsKey("UserFavourites")){
                var data = (string)Application.Current.Properties["UserFavourites"];

                UserFavourites = JsonConvert.DeserializeObject<List<string>>(data);
            } else {
                UserFavourites = new List<string>();
            }
		}

    }
}
