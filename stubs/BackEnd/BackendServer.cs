// Stand-in for the game server itself: its state file (PELRELIN_SERVER_STATE) and settings file (PELRELIN_SERVER_CONFIG).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using LitJson;

namespace BackEnd
{
    internal class ServerAccount
    {
        public string inDate, gamerId, nickname, token, customId, password, subscriptionType;
        public int tbc;
        public bool deviceToken;
        public List<string> coupons = new List<string>();
    }

    internal class ServerLink
    {
        public string from, to, inDate, content;
    }

    internal class ServerRow
    {
        public string table, owner, data;
    }

    internal class ServerState
    {
        public string lastInDate = "";
        public List<ServerAccount> accounts = new List<ServerAccount>();
        public List<ServerLink> friends = new List<ServerLink>();
        public List<ServerLink> requests = new List<ServerLink>();
        public List<ServerLink> messages = new List<ServerLink>();
        public List<ServerRow> rows = new List<ServerRow>();
        public List<string> charges = new List<string>();
    }

    public static class BackendServer
    {
        static ServerState state;
        static JsonData config;
        internal static ServerAccount me;
        internal static bool initialized;
        internal static readonly Dictionary<string, string> savedCharts = new Dictionary<string, string>();
        internal static readonly Random random = new Random();
        // Host only (tests): the calls named here answer 503, as when the network fails.
        public static readonly HashSet<string> Failing = new HashSet<string>();

        static BackendServer()
        {
            UnityEngine.Host.OnReset += Reset;
        }

        /// <summary>Drops the signed-in player and all loaded state; both files are read again on next use.</summary>
        public static void Reset()
        {
            state = null;
            config = null;
            me = null;
            initialized = false;
            savedCharts.Clear();
            Failing.Clear();
        }

        public static string StatePath =>
            Environment.GetEnvironmentVariable("PELRELIN_SERVER_STATE") is string p && p != "" ? p : "pelrelin-server.json";

        public static string ConfigPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PELRELIN_SERVER_CONFIG");
                if (!string.IsNullOrEmpty(p)) return p;
                var dir = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location) ?? AppContext.BaseDirectory;
                return Path.Combine(dir, "BackEnd", "server.json");
            }
        }

        internal static ServerState State
        {
            get
            {
                if (state == null)
                {
                    var path = StatePath;
                    state = File.Exists(path) ? JsonMapper.ToObject<ServerState>(File.ReadAllText(path)) : new ServerState();
                }
                return state;
            }
        }

        internal static JsonData Config => config ??= JsonMapper.ToObject(File.ReadAllText(ConfigPath));

        internal static bool Load()
        {
            try
            {
                _ = Config;
                _ = State;
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("BackEnd server: cannot load settings or state: " + e.Message);
                return false;
            }
        }

        internal static void Save() => File.WriteAllText(StatePath, JsonMapper.ToJson(state));

        internal static JsonData Setting(string key) => Config.ContainsKey(key) ? Config[key] : null;

        internal static JsonData List(string key)
        {
            var j = Setting(key);
            return j != null && j.IsArray ? j : Arr();
        }

        internal static string NewInDate()
        {
            var t = DateTime.UtcNow;
            if (DateTime.TryParse(State.lastInDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var last) && t <= last)
                t = last.AddMilliseconds(1);
            return State.lastInDate = t.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        internal static DateTime Now()
        {
            // A string serverTime setting freezes the clock at that instant for every call, unlike
            // a real server, whose time keeps advancing.
            var fixedTime = Setting("serverTime");
            if (fixedTime != null && fixedTime.IsString)
                return DateTime.Parse((string)fixedTime, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
            return DateTime.UtcNow;
        }

        internal static ServerAccount Find(string gamerInDate) => State.accounts.FirstOrDefault(a => a.inDate == gamerInDate);

        // JSON building
        internal static JsonData Obj()
        {
            var j = new JsonData();
            j.SetJsonType(JsonType.Object);
            return j;
        }

        internal static JsonData Arr()
        {
            var j = new JsonData();
            j.SetJsonType(JsonType.Array);
            return j;
        }

        internal static JsonData S(string v)
        {
            var j = Obj();
            j["S"] = v;
            return j;
        }

        internal static JsonData N(long v)
        {
            var j = Obj();
            j["N"] = v >= int.MinValue && v <= int.MaxValue ? new JsonData((int)v) : new JsonData(v);
            return j;
        }

        internal static JsonData Rows(IEnumerable<JsonData> rows)
        {
            var a = Arr();
            foreach (var r in rows) a.Add(r);
            var j = Obj();
            j["rows"] = a;
            return j;
        }

        internal static BackendReturnObject Ok(JsonData value, string code = "200") =>
            new BackendReturnObject(code, null, "Success", value == null ? "{}" : value.ToJson());

        internal static BackendReturnObject Done(string code = "204")
        {
            Save();
            return Ok(null, code);
        }

        internal static BackendReturnObject Fail(string code, string errorCode, string message) =>
            new BackendReturnObject(code, errorCode, message, "{}");

        internal static BackendReturnObject SignedIn(Func<ServerAccount, BackendReturnObject> call, [CallerMemberName] string name = null)
        {
            _ = State;
            if (Failing.Contains(name)) return Unavailable();
            return me == null ? Fail("401", "BadUnauthorizedException", "bad access_token, 잘못된 access_token 입니다") : call(me);
        }

        internal static BackendReturnObject Unavailable() => Fail("503", "ServiceUnavailable", "service unavailable");

        internal static BackendReturnObject NotFound(string what) => Fail("404", "NotFoundException", what + " not found, " + what + "을(를) 찾을 수 없습니다");
    }
}
