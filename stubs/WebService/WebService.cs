// Stand-in for the game's web services (map tiles, districts, city search, call rating, audience votes, error reports): an HTTP listener on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace WebService
{
    /// <summary>
    /// Answers the PARAMETERS form of the game's requests (e.g. http://127.0.0.1:8112/CityDataTile?tx=..&amp;ty=..&amp;zoom=14),
    /// whatever path prefix comes before the endpoint's name. Settings: the port (argument --port or
    /// WEBSERVICE_PORT, default 8112), the city that a caller's address stands for (WEBSERVICE_IP_CITY, default
    /// Warsaw) and the folder where ratings and error reports are written (WEBSERVICE_DATA_PATH).
    /// </summary>
    public static class Server
    {
        public const int DefaultPort = 8112;
        static HttpListener listener;
        static readonly Random random = new Random();
        static readonly Dictionary<string, int[]> votes = new Dictionary<string, int[]>();
        static int reports;
        static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static readonly string DataPath = Environment.GetEnvironmentVariable("WEBSERVICE_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "webservice");
        static readonly string IpCity = Environment.GetEnvironmentVariable("WEBSERVICE_IP_CITY") ?? "Warsaw";

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            string setting = Environment.GetEnvironmentVariable("WEBSERVICE_PORT");
            int at = Array.IndexOf(args, "--port");
            if (at >= 0 && at + 1 < args.Length)
                setting = args[at + 1];
            if (!string.IsNullOrEmpty(setting))
                port = int.Parse(setting);
            if (args.Contains("--dev-config"))
                Console.WriteLine("Dev config pointed here: " + WriteDevConfig(port));
            Start(port);
            Console.WriteLine("Web services on http://127.0.0.1:" + port + "/ (data in " + DataPath + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Listens on 127.0.0.1 at that port (0: a free one) and returns the port.</summary>
        public static int Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var own = listener;
            Task.Run(async () =>
            {
                while (own.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await own.GetContextAsync(); }
                    catch (Exception) { break; }
                    _ = Task.Run(() => Answer(context));
                }
            });
            return port;
        }

        public static void Stop()
        {
            listener?.Close();
            listener = null;
        }

        /// <summary>
        /// Points the game at this machine: the dev config in the game's persistent folder (GAME_PERSISTENT_DATA_PATH
        /// or its default) gets the version that makes the game read it, empty CDN and storage address lists, and
        /// this stand-in as the generate address, the call-rating, votes and error-report addresses. Other
        /// settings in the file stay.
        /// </summary>
        public static string WriteDevConfig(int port)
        {
            string folder = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "dispatcher-game");
            string path = Path.Combine(folder, "Config", "devConfig.json");
            var config = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
            string host = "127.0.0.1:" + port;
            config["overrideProdConfigVersion"] = 1;
            var webService = config["webService"] as JsonObject ?? new JsonObject();
            config["webService"] = webService;
            webService["cdnAdresses"] = new JsonArray();
            webService["storageAddresses"] = new JsonArray();
            webService["generateAddresses"] = new JsonArray(host);
            webService["viewStarsOnEndCallwwwRequestAdres"] = host + "/RateCall";
            webService["votesApiAddress"] = "http://" + host + "/Votes";
            webService["errorReportAddress"] = "http://" + host + "/ErrorReport";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, config.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return path;
        }

        static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var query = request.QueryString;
            string endpoint = request.Url.AbsolutePath.TrimEnd('/');
            endpoint = endpoint.Substring(endpoint.LastIndexOf('/') + 1);
            object answer = null;
            byte[] body = null;
            try
            {
                switch (endpoint)
                {
                    case "CityDataTile":
                        if (query["zoom"] == CityTiles.Zoom.ToString())
                            answer = CityTiles.Data(long.Parse(query["tx"]), long.Parse(query["ty"]));
                        break;
                    case "MapTile":
                    case "ShaderTile":
                        body = CityTiles.Picture();
                        break;
                    case "LocToDistricts":
                        answer = DistrictsOf(Gazetteer.ByOsmId(long.Parse(query["osmId"])));
                        break;
                    case "CampaignDistricts":
                        answer = DistrictsOf(Gazetteer.ByName(query["city"]));
                        break;
                    case "IpToDistricts":
                        answer = DistrictsOf(Gazetteer.ByName(IpCity));
                        break;
                    case "Random":
                        var city = RandomCity();
                        lock (random)
                            answer = Gazetteer.Districts(city, random.Next(city.Districts.Length));
                        break;
                    case "Translate":
                        answer = Gazetteer.Suggestions(Gazetteer.Search(query["q"]), query["lg"]);
                        break;
                    case "TranslateLoc":
                        var near = query["lat"] != null && query["lon"] != null
                            ? Gazetteer.Nearest(Gazetteer.ParseNumber(query["lat"]), Gazetteer.ParseNumber(query["lon"]))
                            : Gazetteer.ByName(IpCity);
                        answer = Gazetteer.Suggestions(near == null ? new City[0] : new[] { near }, query["lg"]);
                        break;
                    case "RandomPlace":
                        answer = Gazetteer.Suggestions(new[] { RandomCity() }, query["lg"]);
                        break;
                    case "RandomPlaceId":
                        body = Encoding.UTF8.GetBytes(RandomCity().OsmId.ToString());
                        break;
                    case "RateCall":
                        Record("ratings.csv", string.Join(",", DateTime.UtcNow.ToString("o"), query["rate"], query["call"], query["session"]) + "\n");
                        body = Encoding.UTF8.GetBytes("OK");
                        break;
                    case "Votes":
                        answer = Vote(query["action"], query["channelId"] ?? "", query["option"]);
                        break;
                    case "ErrorReport":
                        body = ErrorReport(request);
                        break;
                }
                if (answer != null)
                    body = JsonSerializer.SerializeToUtf8Bytes(answer, answer.GetType(), plain);
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.ContentType = endpoint.EndsWith("Tile") && endpoint != "CityDataTile" ? "image/png" : "application/json";
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { status = "ERROR", error = e.Message }));
            }
            if (body != null)
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static object DistrictsOf(City city) => city == null ? new { status = "NOT_FOUND" } : Gazetteer.Districts(city);

        static City RandomCity()
        {
            lock (random)
                return Gazetteer.Cities[random.Next(Gazetteer.Cities.Length)];
        }

        /// <summary>
        /// The audience votes: "poll" opens a poll of three options on a channel (votes back to zero), "vote" casts
        /// one for option 1, 2 or 3 (what a viewer, or a tester, does), "result" gives the votes cast since the poll.
        /// </summary>
        static object Vote(string action, string channel, string option)
        {
            lock (votes)
            {
                switch (action)
                {
                    case "poll":
                        votes[channel] = new int[3];
                        return new { token = channel };
                    case "vote":
                        int n = int.Parse(option);
                        if (!votes.ContainsKey(channel) || n < 1 || n > 3)
                            return null;
                        votes[channel][n - 1]++;
                        return new { votes_1 = votes[channel][0], votes_2 = votes[channel][1], votes_3 = votes[channel][2] };
                    case "result":
                        var cast = votes.TryGetValue(channel, out var v) ? v : new int[3];
                        return new { token = channel, votes_1 = cast[0], votes_2 = cast[1], votes_3 = cast[2] };
                }
                return null;
            }
        }

        static byte[] ErrorReport(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST")
                return null;
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            string report = reader.ReadToEnd();
            Record("error-report-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Interlocked.Increment(ref reports) + ".json", report);
            return Encoding.UTF8.GetBytes("OK");
        }

        static void Record(string file, string text)
        {
            lock (votes)
            {
                Directory.CreateDirectory(DataPath);
                File.AppendAllText(Path.Combine(DataPath, file), text);
            }
        }
    }
}
