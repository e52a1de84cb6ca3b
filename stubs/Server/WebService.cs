// Stand-in for the app's web service: the texts at Constants.LocaleURL and the endpoints under
// Constants.ServiceBase that Service.cs calls. It listens on their host and port, checks the HTTP Basic
// credentials on every request, keeps a session per sign-in by cookie and answers from data/: the
// registered e-mails, the catalogues with their items, the texts and the track files. Buying is a
// purchase check: nothing is bought here, and only a test's own call to Purchase records a purchase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using readit.Data;

namespace Server
{
    public sealed class WebService : IDisposable
    {
        static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

        readonly HttpListener _listener = new HttpListener();
        readonly string _authorization;
        readonly HashSet<string> _users = JArray.Parse(File.ReadAllText(Path.Combine(Data, "users.json"))).Values<string>().ToHashSet();
        readonly JObject _catalogs = JObject.Parse(File.ReadAllText(Path.Combine(Data, "catalogs.json")));
        readonly List<Key> _keys = new List<Key>();
        readonly Dictionary<string, (string Email, string DeviceId)> _sessions = new Dictionary<string, (string, string)>();

        class Key
        {
            public string Id, Catalog, Buyer, Date, Expires, DeviceId;
        }

        public static void Main()
        {
            using (var service = new WebService())
            {
                service.Start();
                Console.WriteLine("listening on " + Constants.ServiceBase);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public WebService(string username = Constants.Username, string password = Constants.Password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            _listener.Prefixes.Add(Constants.ServiceBase);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => _listener.Close();

        // Records that the e-mail bought a key to the catalogue, valid for a year.
        public void Purchase(string email, string catalogId)
        {
            lock (_keys)
                _keys.Add(new Key
                {
                    Id = (_keys.Count + 1).ToString(),
                    Catalog = catalogId,
                    Buyer = email,
                    Date = DateTime.UtcNow.ToString("yyyy-MM-dd"),
                    Expires = DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-dd")
                });
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                try
                {
                    lock (_keys)
                        Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers["Authorization"] != _authorization)
            {
                response.StatusCode = 401;
                return;
            }
            var body = request.HasEntityBody ? JObject.Parse(new StreamReader(request.InputStream).ReadToEnd()) : new JObject();
            _sessions.TryGetValue(request.Cookies["session"]?.Value ?? "", out var session);
            var path = request.Url.AbsolutePath;
            if (path == new Uri(Constants.LocaleURL).AbsolutePath)
            {
                Send(response, JObject.Parse(File.ReadAllText(Path.Combine(Data, "locales.json"))));
                return;
            }

            switch (path.Substring(new Uri(Constants.ServiceBase).AbsolutePath.Length))
            {
                case "user_loginv2.php":
                    var email = (string)body["email_user"];
                    if (!_users.Contains(email))
                    {
                        Send(response, new JObject { ["error"] = 1 });
                        return;
                    }
                    var sessionId = Guid.NewGuid().ToString("N");
                    _sessions[sessionId] = (email, (string)body["deviceID"]);
                    response.AppendCookie(new Cookie("session", sessionId, "/"));
                    // This device takes the user's keys that no device holds yet.
                    foreach (var key in _keys.Where(k => k.Buyer == email && k.DeviceId == null))
                        key.DeviceId = (string)body["deviceID"];
                    Send(response, new JObject { ["user"] = email });
                    break;
                case "user_get_catalogsv2.php" when session.Email != null:
                    Send(response, new JObject { ["catalogs"] = new JArray(_catalogs.Properties().Select(c => Summary(c.Name, session))) });
                    break;
                case "user_download_catalogv2.php" when session.Email != null:
                    var catalogId = (string)body["catalogID"];
                    if (KeyOf(session.Email, catalogId, (string)body["deviceID"]) == null)
                        Send(response, new JObject { ["error"] = 3 });
                    else if (_catalogs[catalogId]?["items"]?.Type != JTokenType.Array)
                        Send(response, new JObject { ["error"] = 4 });
                    else
                        Send(response, (JObject)_catalogs[catalogId]);
                    break;
                case "user_download_trackv2.php" when session.Email != null:
                    var catalog = request.QueryString["catalogID"];
                    var track = request.QueryString["track"];
                    var file = Path.Combine(Data, "tracks", Path.GetFileName(track));
                    if (KeyOf(session.Email, catalog, (string)body["deviceID"]) == null
                        || _catalogs[catalog]?["items"]?.Any(item => (string)item["file"] == track) != true)
                        response.StatusCode = 403;
                    else if (!File.Exists(file))
                        response.StatusCode = 404;
                    else
                        response.OutputStream.Write(File.ReadAllBytes(file));
                    break;
                case "user_get_catalogsv2.php":
                case "user_download_catalogv2.php":
                case "user_download_trackv2.php":
                    Send(response, new JObject { ["error"] = 2 });
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        // A key of the user to the catalogue, held by the device.
        Key KeyOf(string email, string catalogId, string deviceId) =>
            _keys.Find(k => k.Buyer == email && k.Catalog == catalogId && k.DeviceId == deviceId);

        JObject Summary(string catalogId, (string Email, string DeviceId) session)
        {
            var key = _keys.Find(k => k.Buyer == session.Email && k.Catalog == catalogId);
            return new JObject
            {
                ["id"] = catalogId,
                ["purchased"] = key != null,
                ["device"] = key?.DeviceId == null ? "none" : key.DeviceId == session.DeviceId ? "ok" : "other",
                ["key"] = key == null ? new JObject() : new JObject
                {
                    ["id_key"] = key.Id,
                    ["catalogs"] = key.Catalog,
                    ["id_buyer"] = key.Buyer,
                    ["k_date"] = key.Date,
                    ["expire_in"] = key.Expires,
                    ["lock_state"] = "0"
                }
            };
        }

        static void Send(HttpListenerResponse response, JObject json)
        {
            response.ContentType = "application/json";
            response.OutputStream.Write(Encoding.UTF8.GetBytes(json.ToString()));
        }
    }
}
