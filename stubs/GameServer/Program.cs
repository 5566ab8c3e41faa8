// Stand-in for the game's server: one console program listening on 127.0.0.1 only. TCP port 20005
// (game: names, accounts, leagues, points, remote config, revenue), TCP port 20004 (surveys) and an
// HTTP survey page (20006). One request per connection: u32 big-endian length + body; the reply is
// 'c' + u32 big-endian size + body, and every reply body starts with a u8 status (99 = success).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        const long DaedalusKey = 7120069800446088506;
        const int Error = 0, Taken = 1, Success = 99;
        const int MaxRequest = 1 << 20;

        delegate byte[] Handler(int code, WireReader r, out string what);

        static Store store;
        static string statePath = "gameserver-state.json";
        static long leagueSeconds = 604800;
        static int gamePort = 20005, surveyTcpPort = 20004, surveyPort = 20006, surveyChips = 3000;

        const string Usage = "usage: GameServer [--state FILE] [--league-seconds N] [--game-port N] " +
            "[--survey-tcp-port N] [--survey-port N] [--survey-chips N]";

        public static int Main(string[] args)
        {
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = ctx => { ctx.Cancel = true; stop.Set(); };
            using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
            return Run(args, stop, null);
        }

        /// <summary>Serves until stop is set; ready is set once the ports are open.</summary>
        public static int Run(string[] args, ManualResetEventSlim stop, ManualResetEventSlim ready)
        {
            try
            {
                ParseArgs(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            store = new Store(statePath, leagueSeconds);
            TcpListener game = new TcpListener(IPAddress.Loopback, gamePort);
            TcpListener surveys = new TcpListener(IPAddress.Loopback, surveyTcpPort);
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + surveyPort + "/");
            game.Start();
            surveys.Start();
            http.Start();

            new Thread(() => AcceptLoop(game, gamePort, HandleGame)) { IsBackground = true }.Start();
            new Thread(() => AcceptLoop(surveys, surveyTcpPort, HandleSurvey)) { IsBackground = true }.Start();
            new Thread(() => HttpLoop(http)) { IsBackground = true }.Start();

            Console.WriteLine("GameServer (stand-in) listening on 127.0.0.1: game tcp " + gamePort +
                ", surveys tcp " + surveyTcpPort + ", survey page http://127.0.0.1:" + surveyPort +
                "/survey; state " + store.FilePath + "; league length " + leagueSeconds + " s");

            ready?.Set();
            stop.Wait();
            Console.WriteLine("GameServer stopping");
            game.Stop();
            surveys.Stop();
            http.Close();
            return 0;
        }

        static void ParseArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (i + 1 >= args.Length)
                    throw new ArgumentException("missing value for " + args[i]);
                string v = args[++i];
                switch (args[i - 1])
                {
                    case "--state": statePath = v; break;
                    case "--league-seconds": leagueSeconds = Positive(v, long.MaxValue / 4); break;
                    case "--game-port": gamePort = (int)Positive(v, 65535); break;
                    case "--survey-tcp-port": surveyTcpPort = (int)Positive(v, 65535); break;
                    case "--survey-port": surveyPort = (int)Positive(v, 65535); break;
                    case "--survey-chips": surveyChips = (int)Positive(v, int.MaxValue); break;
                    default: throw new ArgumentException("unknown option " + args[i - 1]);
                }
            }
        }

        static long Positive(string v, long max)
        {
            long n;
            if (!long.TryParse(v, out n) || n < 1 || n > max)
                throw new ArgumentException("bad number " + v);
            return n;
        }

        // ---------- framing ----------

        static void AcceptLoop(TcpListener listener, int port, Handler handler)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                Task.Run(() => Serve(client, port, handler));
            }
        }

        static void Serve(TcpClient client, int port, Handler handler)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = client.SendTimeout = 15000;
                    NetworkStream ns = client.GetStream();
                    byte[] head = new byte[4];
                    ns.ReadExactly(head);
                    int len = new WireReader(head).I32();
                    if (len < 2 || len > MaxRequest)
                        throw new InvalidOperationException("bad request length " + len);
                    byte[] body = new byte[len];
                    ns.ReadExactly(body);
                    WireReader r = new WireReader(body);
                    int code = r.U16();
                    string what;
                    byte[] reply = handler(code, r, out what);
                    if (reply == null)
                        throw new InvalidOperationException("unknown code " + code);
                    byte[] frame = new WireWriter().U8('c').Bytes(reply).ToArray(); // 'c', u32 size, body
                    ns.Write(frame, 0, frame.Length);
                    Console.WriteLine("[" + port + "] " + code + " " + what + " -> " + reply[0]);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[" + port + "] dropped connection: " + e.Message);
                }
            }
        }

        static byte[] Status(int status) { return new byte[] { (byte)status }; }

        static string Show(string s) { return "\"" + (s ?? "").Replace("\n", "\\n") + "\""; }

        // ---------- port 20005: the game ----------

        static byte[] HandleGame(int code, WireReader r, out string what)
        {
            string a, b;
            switch (code)
            {
                case 0:
                    what = "GENERATE_NAMES";
                    return GenerateNames();
                case 2:
                    a = r.Str(); b = r.Str();
                    what = "CREATE_USER device=" + Show(a) + " name=" + Show(b);
                    return CreateUser(a, b);
                case 5:
                    a = r.Str(); b = r.Str();
                    what = "CREATE_NEW_LEAGUE user=" + Show(a) + " league=" + Show(b);
                    return CreateNewLeague(a, b);
                case 10:
                    a = r.Str(); b = r.Str();
                    what = "APP_STARTED device=" + Show(a) + " user=" + Show(b);
                    return AppStarted(a, b, r.Str());
                case 13: case 15: case 19:
                    what = code == 13 ? "IAP_REVENUE" : code == 15 ? "SURVEY_REVENUE" : "AD_REVENUE2";
                    return Revenue(code == 13 ? "iap" : code == 15 ? "survey" : "ad", r, ref what);
                case 17:
                    a = r.Str(); b = r.Str();
                    what = "SYNC_STATS3 user=" + Show(a) + " variation=" + Show(b);
                    return SyncStats(a);
                case 18:
                    byte[] data = r.Bytes();
                    Daedalus.encrypt(data, DaedalusKey); // the same XOR keystream decrypts
                    WireReader d = new WireReader(data);
                    a = d.Str();
                    long points = d.I64();
                    d.I64();
                    what = "UPDATE_USER_POINTS2 user=" + Show(a) + " points=" + points;
                    return UpdatePoints(a, points);
                case 20:
                    a = r.Str(); b = r.Str();
                    what = "NAME_CHANGE user=" + Show(a) + " new=" + Show(b);
                    return NameChange(a, b);
                default:
                    what = null;
                    return null;
            }
        }

        static readonly string[] Adjectives = {
            "Lucky", "Bold", "Sly", "Quick", "Calm", "Wild", "Brave", "Cool",
            "Sharp", "Silent", "Clever", "Royal", "Golden", "Iron", "Crafty", "Steady"
        };
        static readonly string[] Nouns = {
            "Ace", "King", "Queen", "Jack", "Shark", "Fox", "Bluffer", "River",
            "Dealer", "Flush", "Raiser", "Chip", "Joker", "Tiger", "Eagle", "Wolf"
        };

        static byte[] GenerateNames()
        {
            List<string> names = new List<string>();
            lock (store.Lock)
            {
                for (int tries = 0; names.Count < 6 && tries < 1000; tries++)
                {
                    string n = Adjectives[Random.Shared.Next(Adjectives.Length)] +
                        Nouns[Random.Shared.Next(Nouns.Length)] + Random.Shared.Next(10, 1000);
                    if (!names.Contains(n, StringComparer.OrdinalIgnoreCase) && !store.NameTaken(n, null))
                        names.Add(n);
                }
            }
            WireWriter w = new WireWriter().U8(Success).I32(names.Count);
            foreach (string n in names)
                w.Str(n);
            return w.ToArray();
        }

        static bool ValidName(string name) { return name != null && name.Trim().Length >= 3; }

        static byte[] CreateUser(string device, string name)
        {
            if (!ValidName(name))
                return Status(Error);
            lock (store.Lock)
            {
                long now = Store.Now();
                Account a = store.FindAccount(name);
                // The same device registering the same name again (a retry) succeeds again.
                if (a == null || a.DeviceId != device)
                {
                    if (store.NameTaken(name, null))
                        return Status(Taken);
                    a = new Account { Id = store.S.NextAccountId++, DeviceId = device, DisplayName = name, Created = now };
                    store.S.Accounts[name] = a;
                    store.Join(a, Store.DefaultLeague);
                }
                a.LastSeen = now;
                store.DeviceFor(device).User = name;
                store.Save();
            }
            return Status(Success);
        }

        static byte[] CreateNewLeague(string user, string title)
        {
            if (!Store.LeagueTitles.Contains(title))
                return Status(Error);
            lock (store.Lock)
            {
                Account a = store.FindAccount(user);
                if (a == null)
                    return Status(Error);
                League cur = store.FindLeague(a.LeagueId);
                // A retry finds the player already in a running league of that title and keeps it;
                // a league within a minute of its end counts as over (the client's clock decides).
                bool alreadyThere = cur != null && cur.Title == title && Store.Now() < cur.Ends - 60;
                if (!alreadyThere)
                {
                    store.Join(a, title);
                    store.Save();
                }
            }
            return Status(Success);
        }

        static byte[] AppStarted(string device, string user, string token)
        {
            int[] config;
            lock (store.Lock)
            {
                long now = Store.Now();
                Device d = store.DeviceFor(device);
                d.LastSeen = now;
                d.PushToken = token;
                Account a = store.FindAccount(user);
                if (a != null)
                {
                    d.User = user;
                    a.LastSeen = now;
                    a.PushToken = token;
                }
                store.Save();
                config = store.S.Config.InWireOrder();
            }
            WireWriter w = new WireWriter().U8(Success);
            foreach (int v in config)
                w.U16(v);
            return w.ToArray();
        }

        static byte[] Revenue(string kind, WireReader r, ref string what)
        {
            RevenueRecord rec = new RevenueRecord {
                Kind = kind, Experiment = r.U8(), Variation = r.U8(), Value = r.U16(), Time = Store.Now()
            };
            what += " experiment=" + rec.Experiment + " variation=" + rec.Variation + " value=" + rec.Value;
            lock (store.Lock)
            {
                store.S.Revenue.Add(rec);
                store.Save();
            }
            return Status(Success);
        }

        static byte[] SyncStats(string user)
        {
            WireWriter p = new WireWriter();
            lock (store.Lock)
            {
                Account a = store.FindAccount(user);
                if (a == null)
                    return Status(Error);
                League l = store.FindLeague(a.LeagueId);
                if (l == null)
                {
                    store.Join(a, Store.DefaultLeague);
                    store.Save();
                    l = store.FindLeague(a.LeagueId);
                }
                long left = Math.Clamp(l.Ends - Store.Now(), 0, int.MaxValue);
                List<Account> others = store.Members(l).Where(m => m != a).Take(Store.LeagueSize - 1).ToList();
                p.Str(l.Title).I32((int)left).I64(a.Baseline).I32(others.Count);
                foreach (Account m in others)
                {
                    string name = string.IsNullOrEmpty(m.DisplayName) ? store.S.Accounts.First(kv => kv.Value == m).Key : m.DisplayName;
                    p.I64(m.Id).Str(name).I64(Math.Max(0, m.LifetimePoints - m.Baseline));
                }
                p.U8(left == 0 ? 1 : 0);
            }
            return new WireWriter().U8(Success).Bytes(p.ToArray()).ToArray();
        }

        static byte[] UpdatePoints(string user, long points)
        {
            lock (store.Lock)
            {
                Account a = store.FindAccount(user);
                if (a == null)
                    return Status(Error);
                if (a.LifetimePoints != points)
                {
                    a.LifetimePoints = points;
                    store.Save();
                }
            }
            return Status(Success);
        }

        static byte[] NameChange(string user, string newName)
        {
            if (!ValidName(newName))
                return Status(Error);
            lock (store.Lock)
            {
                Account a = store.FindAccount(user);
                if (a == null)
                    return Status(Error);
                if (store.NameTaken(newName, a))
                    return Status(Taken);
                a.DisplayName = newName;
                store.Save();
            }
            return Status(Success);
        }

        // ---------- port 20004: surveys, and the survey page ----------

        static byte[] HandleSurvey(int code, WireReader r, out string what)
        {
            if (code != 5 && code != 6)
            {
                what = null;
                return null;
            }
            string app = r.Str(), device = r.Str();
            what = (code == 5 ? "REQUEST_SURVEY_URL" : "CHECK_FOR_OWED_CHIPS") + " app=" + Show(app) + " device=" + Show(device);
            lock (store.Lock)
            {
                if (code == 5)
                {
                    // A device's unfinished survey is offered again, so a retry gets the same link.
                    string token = store.S.Surveys.Where(kv => kv.Value.DeviceId == device && kv.Value.Completed == 0)
                        .Select(kv => kv.Key).FirstOrDefault();
                    if (token == null)
                    {
                        token = Guid.NewGuid().ToString("N");
                        store.S.Surveys[token] = new Survey { DeviceId = device, App = app, Created = Store.Now() };
                        store.Save();
                    }
                    return new WireWriter().U8(Success).Str("http://127.0.0.1:" + surveyPort + "/survey?id=" + token).ToArray();
                }
                Device d;
                int owed = store.S.Devices.TryGetValue(device, out d) ? d.OwedChips : 0;
                if (owed != 0)
                {
                    d.OwedChips = 0;
                    store.Save();
                }
                what += " chips=" + owed;
                return new WireWriter().U8(Success).I32(owed).ToArray();
            }
        }

        static void HttpLoop(HttpListener http)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); }
                catch { return; }
                Task.Run(() => ServePage(ctx));
            }
        }

        static void ServePage(HttpListenerContext ctx)
        {
            try
            {
                string token = ctx.Request.QueryString["id"];
                int status = 404;
                string text = "No such survey.";
                if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath == "/survey" && token != null)
                {
                    lock (store.Lock)
                    {
                        Survey s;
                        if (store.S.Surveys.TryGetValue(token, out s))
                        {
                            status = 200;
                            text = "Thank you! This survey was already completed.";
                            if (s.Completed == 0)
                            {
                                s.Completed = Store.Now();
                                store.DeviceFor(s.DeviceId).OwedChips += surveyChips;
                                store.Save();
                                text = "Thank you for completing the survey! " + surveyChips + " free chips are waiting for you in the game.";
                            }
                        }
                    }
                }
                byte[] page = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Survey</title></head><body><h1>" +
                    WebUtility.HtmlEncode(text) + "</h1></body></html>");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/html; charset=utf-8";
                ctx.Response.ContentLength64 = page.Length;
                ctx.Response.OutputStream.Write(page, 0, page.Length);
                ctx.Response.Close();
                Console.WriteLine("[http " + surveyPort + "] " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " -> " + status);
            }
            catch (Exception e)
            {
                Console.WriteLine("[http " + surveyPort + "] dropped request: " + e.Message);
                try { ctx.Response.Abort(); } catch { }
            }
        }
    }
}
