// Stand-in for the Central cloud service and the hosts around it, which can't be had here:
// the Central migration-tool API (licences, features, endpoints, download hashes, agent
// locations), the Central hub (feature catalogue), the bootstrapper download, the version
// metadata file, the rules XML file and the product feedback beacon host. One HTTP/1.1 server
// on 127.0.0.1, every answer built from the files in its data folder.
//
// Start: mono CloudStandIn.exe --port 0 --data <folder>   (first stdout line: "listening http://127.0.0.1:PORT/")
// Point the program at it: token "url: http://127.0.0.1:PORT/, apikey: <apikey>, tokenid: <tokenId>",
// settings CloudUrl=http://127.0.0.1:PORT/hub/, MetadataUrl=http://127.0.0.1:PORT/version/CMT_version.json,
// RulesMetadataUrl=http://127.0.0.1:PORT/rules/cmt_rules.xml, FeedbackUrl=http://127.0.0.1:PORT/mtc,
// EnforceHttpsCheck=false.
//
// Decisions (where the client code is silent):
// - Transport: a small TcpListener HTTP/1.1 server (true port 0, exact header names), GET only,
//   one request per connection ("Connection: close"). Repeated slashes in the path are collapsed
//   before routing; API and hub routes match on the path's end, so the token URL and CloudUrl may
//   carry a base path. Other paths: /download/<bootstrapper>, /version/*, /rules/*, /mtc/*;
//   anything else is 404.
// - Authentication (licences, features/current, endpoints, hashes, agent locations): the
//   stand-in holds one token (data/token.json, else the defaults below). x-api-key must equal
//   the apikey, Authorization must be
//   "Passcode base64(tokenId:hex_lower(sha256(ts:bcrypt+apikey)))" with ts the X-Timestamp value and
//   bcrypt = BCrypt.HashPassword(passphrase, "$2a$12$" + base64(tokenId)), as the Central session handler builds it.
//   A missing or wrong header is 401. The timestamp's age is not checked.
// - Licence rule: the stand-in grants no licence, so licences/current is {"licenses":[]},
//   features/current is {"features":[]} and the hub's features/available is [] (the client then
//   reports NoLicenseError). These three are fixed, not read from data.
// - features/supported is data/supported-features.json as it stands.
// - Endpoints: data/endpoints.json items {name, id, machine_id, domain, last_update_ms,
//   last_registered_at} plus those added by AddEndpoint. "since" (unix seconds, <= 0 = all) keeps
//   items whose last update or registration is at or after it; pages of 2 items from "offset";
//   "total" counts all items, "filtered" those kept; last_successful_update is sent in ms.
// - Hashes: SHA-256 of data/EvteniaSetup.exe in upper-case hex without separators, the form
//   the coordinator's BootstrapperStorage.CalculateChecksum gives, sent as windows_thin_installer and windows.
// - Agent locations: one "Windows Thin Installer" entry whose url is this server's
//   /download/EvteniaSetup.exe (application/octet-stream, Content-Disposition attachment with
//   the file name the coordinator's CidUpdater copies into the package, EvteniaSetup.exe).
// - Version: data/version.json as it stands. Rules: data/rules.xml as it stands (the
//   build copies the default rules of the Rules project, MtcRules.xml, there unless the data folder has its own).
// - Beacons: each request path under /mtc/ is recorded (Beacons) and answered 404, which the
//   client counts as accepted.
// - Tests may call FailNext(path, status): the next request whose path ends with that path is
//   answered with that HTTP status.
// - A data file that is missing gives 404 for its request (token and endpoints: defaults/empty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    /// <summary>One cloud endpoint as the stand-in holds it (the shape of data/endpoints.json).</summary>
    public class CloudEndpointEntry
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("machine_id")] public string MachineId { get; set; }
        [JsonProperty("domain")] public string Domain { get; set; }
        [JsonProperty("last_update_ms")] public long LastUpdateMs { get; set; }
        [JsonProperty("last_registered_at")] public DateTime LastRegisteredAt { get; set; }
    }

    /// <summary>The cloud HTTP stand-in; start it with <see cref="Start"/>, stop it with <see cref="Stop"/>.</summary>
    public class CloudStandInServer
    {
        public const string DefaultTokenId = "0123456789abcdef0123";
        public const string DefaultApiKey = "standin-apikey-1";
        public const string DefaultPassphrase = "StandIn-Passphrase-1";
        public const string BootstrapperFileName = "EvteniaSetup.exe";
        private const int PageSize = 2;
        private const string JsonType = "application/json; charset=utf-8";
        private const string XmlType = "application/xml; charset=utf-8";
        private const string OctetType = "application/octet-stream";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string dataFolder;
        private readonly int requestedPort;
        private readonly object sync = new object();
        private readonly List<CloudEndpointEntry> endpoints = new List<CloudEndpointEntry>();
        private readonly List<string> beacons = new List<string>();
        private readonly Dictionary<string, int> failNext = new Dictionary<string, int>();
        private readonly Lazy<string> bcrypt;
        private TcpListener listener;
        private volatile bool running;

        public CloudStandInServer(string dataFolder, int port = 0)
        {
            this.dataFolder = dataFolder;
            requestedPort = port;
            TokenId = DefaultTokenId;
            ApiKey = DefaultApiKey;
            Passphrase = DefaultPassphrase;
            var token = ReadJson("token.json") as JObject;
            if (token != null)
            {
                TokenId = (string)token["tokenId"] ?? TokenId;
                ApiKey = (string)token["apikey"] ?? ApiKey;
                Passphrase = (string)token["passphrase"] ?? Passphrase;
            }
            var list = ReadJson("endpoints.json");
            if (list != null)
                endpoints.AddRange(list.ToObject<List<CloudEndpointEntry>>());
            bcrypt = new Lazy<string>(() => BCrypt.Net.BCrypt.HashPassword(Passphrase, "$2a$12$" + Base64(TokenId)));
        }

        public string TokenId { get; }
        public string ApiKey { get; }
        public string Passphrase { get; }
        public int Port { get; private set; }

        /// <summary>The base URL, e.g. "http://127.0.0.1:1234/".</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>The token text the program's sign-in takes.</summary>
        public string TokenText => "url: " + BaseUrl + ", apikey: " + ApiKey + ", tokenid: " + TokenId;

        /// <summary>The feedback beacon request paths received so far, oldest first.</summary>
        public IList<string> Beacons
        {
            get { lock (sync) return beacons.ToList(); }
        }

        /// <summary>Starts listening on 127.0.0.1 and returns the port.</summary>
        public int Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "CloudStandIn" }.Start();
            return Port;
        }

        public void Stop()
        {
            running = false;
            listener?.Stop();
        }

        /// <summary>Adds a cloud endpoint; its last update is now unless given.</summary>
        public void AddEndpoint(string name, string id, string machineId, string domain, DateTime? lastUpdate = null, DateTime? registeredAt = null)
        {
            var now = DateTime.UtcNow;
            lock (sync)
                endpoints.Add(new CloudEndpointEntry
                {
                    Name = name, Id = id, MachineId = machineId, Domain = domain,
                    LastUpdateMs = (long)((lastUpdate ?? now).ToUniversalTime() - Epoch).TotalMilliseconds,
                    LastRegisteredAt = (registeredAt ?? now).ToUniversalTime()
                });
        }

        /// <summary>Makes the next request whose path ends with <paramref name="path"/> fail with <paramref name="httpStatus"/>.</summary>
        public void FailNext(string path, int httpStatus)
        {
            lock (sync) failNext[path] = httpStatus;
        }

        /// <summary>Writes one line per request when set (the console program sets it).</summary>
        public Action<string> Log { get; set; }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { if (running) continue; return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var head = ReadHead(stream);
                    if (head == null) return;
                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var requestLine = lines[0].Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var line in lines.Skip(1).Where(l => l.Contains(':')))
                        headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
                    var response = requestLine.Length < 3 ? Text(400, "bad request") : Handle(requestLine[0], requestLine[1], headers);
                    Log?.Invoke(requestLine[0] + " " + (requestLine.Length > 1 ? requestLine[1] : "") + " -> " + response.Status);
                    Write(stream, response);
                }
                catch (IOException) { }
                catch (Exception e)
                {
                    Log?.Invoke("error: " + e);
                    try { Write(stream, Text(500, e.Message)); } catch (Exception) { }
                }
            }
        }

        private static string ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 65536)
            {
                var b = stream.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                var n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                    return Encoding.ASCII.GetString(bytes.ToArray(), 0, n - 4);
            }
            return null;
        }

        private class Reply
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
            public string Disposition;
        }

        private static Reply Json(string json) => new Reply { Status = 200, ContentType = JsonType, Body = Encoding.UTF8.GetBytes(json) };
        private static Reply Json(JToken token) => Json(token.ToString(Formatting.None));
        private static Reply Text(int status, string text) => new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };

        private static void Write(Stream stream, Reply reply)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(reply.Status).Append(' ').Append(Reason(reply.Status)).Append("\r\n");
            head.Append("Content-Type: ").Append(reply.ContentType).Append("\r\n");
            if (reply.Disposition != null)
                head.Append("Content-Disposition: ").Append(reply.Disposition).Append("\r\n");
            head.Append("Content-Length: ").Append(reply.Body.Length).Append("\r\n");
            head.Append("Connection: close\r\n\r\n");
            var headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(reply.Body, 0, reply.Body.Length);
            stream.Flush();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                default: return ((HttpStatusCode)status).ToString();
            }
        }

        private Reply Handle(string method, string target, Dictionary<string, string> headers)
        {
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                var slash = target.IndexOf('/', "http://".Length);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            var queryAt = target.IndexOf('?');
            var path = Regex.Replace(queryAt < 0 ? target : target.Substring(0, queryAt), "/{2,}", "/");
            var query = queryAt < 0 ? string.Empty : target.Substring(queryAt + 1);

            lock (sync)
            {
                var fail = failNext.Keys.FirstOrDefault(p => path.EndsWith(p, StringComparison.Ordinal));
                if (fail != null)
                {
                    var status = failNext[fail];
                    failNext.Remove(fail);
                    return Text(status, "failure requested by a test");
                }
            }
            if (method != "GET")
                return Text(405, "only GET");

            if (path.StartsWith("/mtc/", StringComparison.Ordinal))
            {
                lock (sync) beacons.Add(path + (query.Length > 0 ? "?" + query : ""));
                return Text(404, "beacon recorded");
            }
            if (path.EndsWith("/api/features/supported", StringComparison.Ordinal))
                return File("supported-features.json", JsonType);
            if (path.EndsWith("/api/features/available", StringComparison.Ordinal))
                return Json("[]");
            if (path == "/download/" + BootstrapperFileName)
            {
                var reply = File(BootstrapperFileName, OctetType);
                if (reply.Status == 200)
                    reply.Disposition = "attachment; filename=" + BootstrapperFileName;
                return reply;
            }
            if (path.StartsWith("/version/", StringComparison.Ordinal))
                return File("version.json", JsonType);
            if (path.StartsWith("/rules/", StringComparison.Ordinal))
                return File("rules.xml", XmlType);

            var api = new[] { "licenses/current", "features/current", "endpoints", "download/hashes", "deployment/agent/locations" }
                .FirstOrDefault(p => path.EndsWith("/migration-tool/v1/" + p, StringComparison.Ordinal));
            if (api == null)
                return Text(404, "no such path");
            if (!Authorized(headers))
                return Text(401, "passcode refused");

            switch (api)
            {
                case "licenses/current":
                    return Json("{\"licenses\":[]}");
                case "features/current":
                    return Json("{\"features\":[]}");
                case "endpoints":
                    return Endpoints(query);
                case "download/hashes":
                    var payload = Path.Combine(dataFolder, BootstrapperFileName);
                    if (!System.IO.File.Exists(payload))
                        return Text(404, "no bootstrapper");
                    string hash;
                    using (var sha = SHA256.Create())
                        hash = BitConverter.ToString(sha.ComputeHash(System.IO.File.ReadAllBytes(payload))).Replace("-", string.Empty);
                    return Json(new JObject { ["hashes"] = new JObject { ["business"] = new JObject { ["windows_thin_installer"] = hash, ["windows"] = hash }, ["home"] = new JObject() } });
                default:
                    return Json(new JObject
                    {
                        ["installerInfo"] = new JArray(new JObject { ["platform"] = "Windows Thin Installer", ["beta"] = false, ["url"] = BaseUrl + "download/" + BootstrapperFileName })
                    });
            }
        }

        private bool Authorized(Dictionary<string, string> headers)
        {
            string key, ts, auth;
            if (!headers.TryGetValue("x-api-key", out key) || !headers.TryGetValue("X-Timestamp", out ts)
                || !headers.TryGetValue("Authorization", out auth) || !auth.StartsWith("Passcode ", StringComparison.Ordinal))
                return false;
            if (key != ApiKey)
                return false;
            string hex;
            using (var sha = SHA256.Create())
                hex = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(ts + ":" + bcrypt.Value + "+" + ApiKey)).Select(b => b.ToString("x2")));
            return auth.Substring("Passcode ".Length).Trim() == Base64(TokenId + ":" + hex);
        }

        private Reply Endpoints(string query)
        {
            var args = query.Split('&').Where(p => p.Contains('=')).ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1));
            long since;
            int offset;
            if (!args.ContainsKey("since") || !long.TryParse(args["since"], out since))
                since = 0;
            if (!args.ContainsKey("offset") || !int.TryParse(args["offset"], out offset) || offset < 0)
                offset = 0;
            List<CloudEndpointEntry> all;
            lock (sync) all = endpoints.ToList();
            var kept = all.Where(e => since <= 0 || e.LastUpdateMs >= since * 1000
                                      || e.LastRegisteredAt.ToUniversalTime() >= Epoch.AddSeconds(since)).ToList();
            var items = new JArray(kept.Skip(offset).Take(PageSize).Select(e => new JObject
            {
                ["name"] = e.Name,
                ["id"] = e.Id,
                ["machine_id"] = e.MachineId,
                ["info"] = new JObject { ["domain_name"] = e.Domain },
                ["status"] = new JObject { ["alc/last_successful_update"] = e.LastUpdateMs },
                ["last_registered_at"] = e.LastRegisteredAt.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")
            }));
            return Json(new JObject { ["total"] = all.Count, ["filtered"] = kept.Count, ["items"] = items });
        }

        private Reply File(string name, string contentType)
        {
            var path = Path.Combine(dataFolder, name);
            if (!System.IO.File.Exists(path))
                return Text(404, name + " is not in the data folder");
            return new Reply { Status = 200, ContentType = contentType, Body = System.IO.File.ReadAllBytes(path) };
        }

        private JToken ReadJson(string name)
        {
            var path = Path.Combine(dataFolder, name);
            if (!System.IO.File.Exists(path))
                return null;
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.DateTime, DateTimeZoneHandling = DateTimeZoneHandling.Utc })
                return JToken.ReadFrom(reader);
        }

        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            var port = 0;
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else { Console.Error.WriteLine("usage: CloudStandIn.exe [--port N] [--data FOLDER]"); return 2; }
            }
            var server = new CloudStandInServer(Path.GetFullPath(data), port) { Log = line => Console.Error.WriteLine(line) };
            server.Start();
            Console.WriteLine("listening " + server.BaseUrl);
            Console.Out.Flush();
            Console.Error.WriteLine("token: " + server.TokenText + "   passphrase: " + server.Passphrase);
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
