// Stand-in for the game's HTTP server: the listener, the routes, the data tables and the player accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    /// <summary>One player: Me holds the user/me record, Data the player/data arrays, with the keys the client reads.</summary>
    public class Account
    {
        public string Token;
        public string Login;   // "DEV:<device id>" or "<platform>:<platform token>"
        public JObject Me;
        public JObject Data;
        /// <summary>Each item id the player ever obtained → its best rarity (the item collection).</summary>
        public Dictionary<int, int> Unlocked = new Dictionary<int, int>();
        /// <summary>The UTC day ("yyyy-MM-dd") of the last sign-in, for the daily login count.</summary>
        public string LoginDay;
    }

    /// <summary>The form (and query) fields of one request, and the account its "token" field names.</summary>
    public class Request
    {
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public Account Player;
        public string this[string key] { get { string v; return Form.TryGetValue(key, out v) ? v : null; } }
        public int Int(string key) { int v; return int.TryParse(this[key], out v) ? v : 0; }
        public long Long(string key) { long v; return long.TryParse(this[key], out v) ? v : 0; }
    }

    public partial class StandInServer
    {
        // Each path the game calls (as written after the server address) has one handler; a handler returns a
        // JToken (sent as JSON) or a string (sent as plain text). A config table is served from data/<name>.json.
        readonly Dictionary<string, Func<Request, object>> routes = new Dictionary<string, Func<Request, object>>();
        readonly Dictionary<string, JArray> tables = new Dictionary<string, JArray>();
        readonly Dictionary<string, Account> byToken = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> byLogin = new Dictionary<string, Account>();
        readonly string dataDir;
        readonly object gate = new object();
        HttpListener listener;
        long nextId = 1;
        long nextUserId = 1001;

        public string Address { get; private set; }
        /// <summary>Seconds added to the real clock, so a test can let server time pass.</summary>
        public long ClockShift;
        public long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockShift; } }

        public StandInServer(string dataDir = null)
        {
            this.dataDir = dataDir ?? Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "data");
            // Each area's file adds its paths in a method named Add<Area>Routes.
            foreach (var m in typeof(StandInServer).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (m.Name.StartsWith("Add") && m.Name.EndsWith("Routes") && m.GetParameters().Length == 0) m.Invoke(this, null);
        }

        /// <summary>Listens on 127.0.0.1, on the given port or (0) a free one.</summary>
        public void Start(int port = 0)
        {
            for (int tries = 1; ; tries++)
            {
                int p = port;
                if (p == 0) { var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); p = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { l.Start(); }
                catch (HttpListenerException) { l.Close(); if (port != 0 || tries >= 5) throw; continue; }
                listener = l;
                Address = "http://127.0.0.1:" + p + "/";
                new Thread(() => Serve(l)) { IsBackground = true, Name = "GameServerStandIn" }.Start();
                return;
            }
        }

        public void Stop()
        {
            if (listener != null) listener.Close();
            listener = null;
        }

        /// <summary>The account a session token names, or null (for tests and the player).</summary>
        public Account PlayerByToken(string token)
        {
            lock (gate) { Account a; return token != null && byToken.TryGetValue(token, out a) ? a : null; }
        }

        void Serve(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            int status = 200;
            string text, type = "application/json; charset=utf-8";
            try
            {
                Request req = ReadRequest(ctx.Request);
                lock (gate)
                {
                    string token = req["token"];
                    if (token != null) byToken.TryGetValue(token, out req.Player);
                    object reply = Handle(path, req);
                    if (reply == null) { status = 404; reply = Error("No such path: " + path); Console.Error.WriteLine("stand-in server: no handler for " + path); }
                    if (reply is string) type = "text/plain; charset=utf-8";
                    text = reply is JToken ? ((JToken)reply).ToString(Formatting.None) : reply.ToString();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("stand-in server: " + path + ": " + e);
                status = 500;
                text = Error("Server error: " + e.Message).ToString(Formatting.None);
            }
            try
            {
                // Replies are plain (no Content-Encoding): BgServer un-gzips only when the engine's WWW reports the
                // header under the exact key "CONTENT-ENCODING", and reads www.text otherwise.
                byte[] body = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        object Handle(string path, Request req)
        {
            Func<Request, object> handler;
            if (routes.TryGetValue(path, out handler)) return handler(req);
            // The config tables that "version" announces, by their lower-case names, and the two lists themselves.
            if (path == "version" || path == "properties" || Table("version").Any(v => ((string)v["n"]).ToLowerInvariant() == path)) return Table(path);
            return null;
        }

        static Request ReadRequest(HttpListenerRequest r)
        {
            var req = new Request();
            AddPairs(req.Form, r.Url.Query.TrimStart('?'));
            string body;
            using (var sr = new StreamReader(r.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
            string type = r.ContentType ?? "";
            int b = type.IndexOf("boundary=");
            if (type.StartsWith("multipart/form-data") && b >= 0)
                foreach (string part in body.Split(new[] { "--" + type.Substring(b + 9).Trim('"') }, StringSplitOptions.None))
                {
                    int split = part.IndexOf("\r\n\r\n");
                    Match m = Regex.Match(part, "name=\"?([^\";\r\n]+)");
                    if (split >= 0 && m.Success) req.Form[m.Groups[1].Value] = part.Substring(split + 4).TrimEnd('\r', '\n');
                }
            else
                AddPairs(req.Form, body);
            return req;
        }

        static void AddPairs(Dictionary<string, string> form, string text)
        {
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        // ---- shared helpers for the handlers ----

        /// <summary>A route that needs a signed-in player (form field "token").</summary>
        Func<Request, object> Signed(Func<Request, object> handler)
        {
            return r => r.Player == null ? Error("Your session has expired. Please restart the game.") : handler(r);
        }

        /// <summary>A failure as BgServer.HasError reads it: the key "error" present, and "msg".</summary>
        static JObject Error(string msg)
        {
            return new JObject { { "error", 1 }, { "msg", msg } };
        }

        string DataFile(string name) { return Path.Combine(dataDir, name + ".json"); }

        /// <summary>A data file (config table) as loaded once; callers must not change it.</summary>
        JArray Table(string name)
        {
            JArray t;
            if (!tables.TryGetValue(name, out t)) tables[name] = t = JArray.Parse(File.ReadAllText(DataFile(name)));
            return t;
        }

        JObject Row(string table, long id)
        {
            return Table(table).Children<JObject>().FirstOrDefault(o => (long)o["Id"] == id);
        }

        /// <summary>A value of the properties table (PropertyKey → PropertyValue), 0 if absent.</summary>
        double Prop(string key)
        {
            var row = Table("properties").Children<JObject>().FirstOrDefault(o => (string)o["PropertyKey"] == key);
            return row == null ? 0 : (double)row["PropertyValue"];
        }

        static readonly string[] itemTables = { "weapon", "armor", "shield", "engine", "crew", "gacha", "misc" };

        /// <summary>The config row of an item id and its Item.Type (1 weapon ... 5 crew, 6 gacha, 7 misc), or null/0.</summary>
        JObject Item(int itemId, out int itemType)
        {
            for (int i = 0; i < itemTables.Length; i++)
            {
                JObject row = Row(itemTables[i], itemId);
                if (row != null) { itemType = i + 1; return row; }
            }
            itemType = 0;
            return null;
        }

        long NewId() { return nextId++; }

        JArray List(Account a, string key) { return (JArray)a.Data[key]; }

        static string IsoTime(long unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        }
    }
}
