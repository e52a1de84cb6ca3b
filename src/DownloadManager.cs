/*
 * Downloads catalog audio files into the app's external Downloads folder and maps each item to a
 * file name there. An item counts as downloaded only if that file exists, so DownloadFile starts a
 * request just for missing files. StartDownload gets the body through the service manager, writes
 * it to disk and reports success or failure to FlurryMediator.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Xamarin.Forms;

using Android.Net;
using Android.App;
using readit.Model;
using Android;
using Android.OS;
using readit.Data;

namespace readit
{
    public static class DownloadManager
    {
        private static List<CatalogItem> _pendingItems;

        public static void Init()
        {
            _pendingItems = new List<CatalogItem>();
        }

        public static string GetItemFileLocalPath(CatalogItem item)
        {
            string fileName =  item.File;
            // Items in "fr" keep the plain name, and others get a language prefix. For example,
            // Language "en" and File "book/ch1.mp3" give "en_book%2Fch1.mp3" once the path is
            // decoded.
            if (item.Language != "fr")
            {
                fileName = item.Language + "_" + fileName;
            }


            // Each '/' inside File is escaped before the whole name is, so it is still "%2F" once the
            // path is decoded and the name stays a single path segment; the last segment is the
            // name that is stored.
            string[] segs = Android.Net.Uri.Parse(System.Uri.EscapeDataString(fileName.Replace("/", "%2F"))).Path.Split('/');
            string file = segs[segs.Length - 1];


            // The folder belongs to the app on external storage.
            var downloadsFolder = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            return Path.Combine(downloadsFolder, file);
        }

        public static bool IsItemDownloaded(CatalogItem item)
        {
            var path = GetItemFileLocalPath(item);
            return File.Exists(path);
        }

        public static void DownloadFile(CatalogItem item)
        {
            if (IsItemDownloaded(item) == false)
            {
                StartDownload(item);
            }
        }

        /// <summary>
        /// Because this is async void, DownloadFile returns once the request is under way, and
        /// exceptions from writing the file do not reach the caller.
        /// </summary>
        static private async void StartDownload(CatalogItem item)
        {


            var reqResponse = await App.ServiceManager.DownloadItem(AppConfig.UserPreferredCatalog, item);
            if (reqResponse != null && reqResponse.ErrorCode == 0)
            {

                // FileMode.Create overwrites any file already at that path.
                using (var streamToWriteTo = File.Open(GetItemFileLocalPath(item), FileMode.Create))
                {
                    await reqResponse.BinaryData.CopyToAsync(streamToWriteTo);
                }

                FlurryMediator.TrackDownloaded(item);
            }
            else
            {
                FlurryMediator.TrackDownloadFailed(item);
            }

        }
    }
}
