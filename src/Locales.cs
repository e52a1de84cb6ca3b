/*
 * Holds a JSON object of translations whose top-level keys are locale codes, and looks strings up
 * by dotted path within the current locale. Init picks the saved locale or else the first key in
 * the JSON, SetLanguage switches and saves the locale, and GetTranslation reads from it. Init must
 * run before the other two.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using readit.Droid;

namespace readit
{
    public static class Locales
    {
        private static JObject _data;
        private static string _locale;
        public static void Init(JObject json)
        {
            _data = json;
            if (Application.Current.Properties.ContainsKey("appLocale"))
            {
                _locale = (string)Application.Current.Properties["appLocale"];
            }
            else
            {
                // With no saved choice, the first property in the JSON's order becomes the locale,
                // and an empty object leaves it null.
                foreach(var item in _data)
                {
                    _locale = item.Key;
                    break;
                }
            }
        }

        public static void SetLanguage(string lang)
        {
            // A language absent from the data is ignored, and the current locale is kept.
            if (_data.SelectToken(lang) != null)
            {
                _locale = lang;
                Application.Current.Properties["appLocale"] = _locale;
                Application.Current.SavePropertiesAsync();
            }

        }

        public static string GetTranslation(string path)
        {
            // Locale "en" and path "menu.title" give the lookup "en.menu.title", and a missing
            // entry returns "[menu.title]".
            var lookup = string.Join(".", new string[] { _locale, path });
            string translation = (string)_data.SelectToken(lookup);
            if (translation == null)
            {
                translation = "[" + path + "]";
            }
            return translation;
        }
    }
}
