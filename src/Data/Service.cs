/*
 * Talks to the backend over HTTP with one HttpClient that carries a Basic authorization header on
 * every request. JSON requests go through RequestServer, which picks the URL, POSTs when a body is
 * given and GETs otherwise. It folds server errors, failed statuses, network failures and timeouts
 * into a RequestResponse with an error code. DownloadItem posts on its own path, returns the body
 * as a stream and updates the item's FileState as it goes. Request bodies carry a device id from
 * PhysicalDevice.GenerateUDID, which depends on the UID set by SetUID.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;


namespace readit.Data
{
    public class Service : IService
    {
        private HttpClient _client;

        public Service()
        {
            var authenticationString = $"{Constants.Username}:{Constants.Password}";
            // The credentials are joined as "user:password" and Base64-encoded from UTF-8 bytes,
            // the form Basic authentication expects.
            var base64String = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(authenticationString));

            _client = new HttpClient();
            _client.DefaultRequestHeaders.Authorization  =                                 new AuthenticationHeaderValue("Basic", base64String);
        }

        public async Task<Model.RequestResponse> GetLocales()
        {
            // An empty service name plus forcedURL makes RequestServer use LocaleURL instead of
            // ServiceBase, as a GET since no body is given.
            return await RequestServer("", null, Constants.LocaleURL);
        }
        public async Task<Model.RequestResponse> LoginUser(string email)
        {
            JObject data = new JObject();
            data.Add("email_user", email);
            data.Add("deviceID", PhysicalDevice.GenerateUDID());
            Console.WriteLine("deviceID: " +data);
            return await RequestServer("user_loginv2.php", data);
        }

        public async Task<Model.RequestResponse> GetUserCatalogs()
        {
            // No body is given, so this request is a GET.
            return await RequestServer("user_get_catalogsv2.php");
        }

        public async Task<Model.RequestResponse> GetCatalog(string catalogId)
        {
            JObject data = new JObject();
            data.Add("catalogID", catalogId);
            data.Add("deviceID", PhysicalDevice.GenerateUDID());
            data.Add("version", Constants.CatalogVersion);
            return await RequestServer("user_download_catalogv2.php", data);
        }


        private async Task<Model.RequestResponse> RequestServer(string service, JObject jsonObject = null, string forcedURL = "")
        {
            var reqResponse = new Model.RequestResponse();
            // ServiceBase plus the service name is parsed even when forcedURL replaces it, so
            // ServiceBase must be a valid absolute URI on its own.
            Uri originalDestination = new Uri(Constants.ServiceBase + service);
            if (forcedURL != "")
            {
                originalDestination = new Uri(forcedURL);
            }
            try
            {

                HttpResponseMessage response = null;
                if (jsonObject != null)
                {
                    HttpContent jsonContent = new StringContent(jsonObject.ToString(), System.Text.Encoding.UTF8, "application/json");
                    response = await _client.PostAsync(originalDestination, jsonContent);
                }
                else
                {
                    response = await _client.GetAsync(originalDestination);

                }
                if (response.IsSuccessStatusCode)
                {
                    // A successful response must be a JSON object; other bodies throw, and only
                    // HttpRequestException and a timeout's TaskCanceledException are caught here.
                    JObject data = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());
                    if (data.ContainsKey("error"))
                    {
                        // An "error" field, even inside a 2xx response, sets ErrorCode to its
                        // integer value, and Data still receives the whole object.
                        reqResponse.ErrorCode = (int)data.GetValue("error");
                    }

                    reqResponse.Data = data;
                }
                else
                {
                    // For a non-success status, ErrorCode is -1 and Data holds the status code
                    // under the key "repsonse".
                    reqResponse.ErrorCode = -1;
                    reqResponse.Data = new JObject(new JProperty("repsonse", response.StatusCode));
                }

                return reqResponse;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                // Network failures and timeouts are reported like a failed status, with the
                // exception message under the same key.
                reqResponse.ErrorCode = -1;
                reqResponse.Data = new JObject(new JProperty("repsonse", e.Message));
                return reqResponse;

            }

           
        }

        public async Task<readit.Model.RequestResponse> DownloadItem(string catalogID, readit.Model.CatalogItem item)
        {
            // The item shows as downloading before the request starts, and each path below sets it
            // to DOWNLOADED or NOT_DOWNLOADED.
            item.FileState = Model.DownloadState.DOWNLOADING;
            var reqResponse = new Model.RequestResponse();
            // The query string uses the stored preferred catalog, while the JSON body uses the
            // catalogID argument. The track name is escaped for the query.
            Uri originalDestination = new Uri(Constants.ServiceBase + "user_download_trackv2.php?catalogID=" + AppConfig.UserPreferredCatalog + "&track=" + Uri.EscapeDataString(item.File));
			JObject data = new JObject();
			data.Add("catalogID", catalogID);
			data.Add("track", item.File);
			data.Add("deviceID", PhysicalDevice.GenerateUDID());
            try
            {
				
                HttpContent jsonContent = new StringContent(data.ToString(), System.Text.Encoding.UTF8, "application/json");

                var response = await _client.PostAsync(originalDestination, jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    // The body is handed back as an unread stream, which the caller copies to
                    // disk.
                    reqResponse.BinaryData = await response.Content.ReadAsStreamAsync();
                    item.FileState = Model.DownloadState.DOWNLOADED;

                }
                else
                {
                    reqResponse.ErrorCode = -1;
                    reqResponse.Data = new JObject(new JProperty("repsonse", response.StatusCode));
                    item.FileState = Model.DownloadState.NOT_DOWNLOADED;
                }

                return reqResponse;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                item.FileState = Model.DownloadState.NOT_DOWNLOADED;
                Console.WriteLine(e);
                // Unlike RequestServer, a network failure here yields null, which callers must
                // check for.
                return null;
            }

        }
    }
}
