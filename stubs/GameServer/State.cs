// Stand-in for the game's server: its state (accounts, leagues, devices, surveys, revenue records,
// remote config), kept in memory and in one JSON file that is rewritten after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    /// <summary>Remote config sent on APP_STARTED, in AppConfig.ReadParamsFromServer's order.</summary>
    public class Config
    {
        public int ExperimentNum { get; set; } = 0;
        public int GroupsPerExperiment { get; set; } = 2;
        public int ProvideDailyBonus { get; set; } = 1;
        public int DontUseSurveys { get; set; } = 0;
        public int UseNewTables { get; set; } = 1;
        public int AiAndFilter { get; set; } = 6;
        public int AdViewTimer { get; set; } = 0;
        public int UserAggressionAdjustment { get; set; } = 1;
        public int AllowAdForLeaguePoints { get; set; } = 1;
        public int AdForChipsType { get; set; } = 2;
        public int GrandmaUsesCookies { get; set; } = 2;
        public int UsesIAPVariation2 { get; set; } = 0;
        public int UsesIAPVariation1 { get; set; } = 1;
        public int DontUseSurveys2 { get; set; } = 0;
        public int LargerInitialBankroll { get; set; } = 0;
        public int UseFiveMinuteAdDelay { get; set; } = 0;

        public int[] InWireOrder()
        {
            return new int[] {
                ExperimentNum, GroupsPerExperiment, ProvideDailyBonus, DontUseSurveys, UseNewTables,
                AiAndFilter, AdViewTimer, UserAggressionAdjustment, AllowAdForLeaguePoints,
                AdForChipsType, GrandmaUsesCookies, UsesIAPVariation2, UsesIAPVariation1,
                DontUseSurveys2, LargerInitialBankroll, UseFiveMinuteAdDelay
            };
        }
    }

    /// <summary>An account, keyed by the first registered name; DisplayName changes on rename.</summary>
    public class Account
    {
        public long Id { get; set; }
        public string DeviceId { get; set; }
        public string DisplayName { get; set; }
        public long LifetimePoints { get; set; }
        public long LeagueId { get; set; }
        public long Baseline { get; set; }
        public string PushToken { get; set; }
        public long Created { get; set; }
        public long LastSeen { get; set; }
    }

    public class League
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public long Created { get; set; }
        public long Ends { get; set; }
    }

    public class Device
    {
        public string User { get; set; }
        public string PushToken { get; set; }
        public long LastSeen { get; set; }
        public int OwedChips { get; set; }
    }

    public class Survey
    {
        public string DeviceId { get; set; }
        public string App { get; set; }
        public long Created { get; set; }
        public long Completed { get; set; }
    }

    public class RevenueRecord
    {
        public string Kind { get; set; }
        public int Experiment { get; set; }
        public int Variation { get; set; }
        public int Value { get; set; }
        public long Time { get; set; }
    }

    public class State
    {
        public Config Config { get; set; } = new Config();
        public long NextAccountId { get; set; } = 1;
        public long NextLeagueId { get; set; } = 1;
        public Dictionary<string, Account> Accounts { get; set; } = new Dictionary<string, Account>();
        public List<League> Leagues { get; set; } = new List<League>();
        public Dictionary<string, Device> Devices { get; set; } = new Dictionary<string, Device>();
        public Dictionary<string, Survey> Surveys { get; set; } = new Dictionary<string, Survey>();
        public List<RevenueRecord> Revenue { get; set; } = new List<RevenueRecord>();
    }

    /// <summary>The state plus its file. Callers hold Lock while reading or changing it.</summary>
    public class Store
    {
        public const int LeagueSize = 25;
        public const string DefaultLeague = "Amateur\nLeague Mid";
        public static readonly string[] LeagueTitles = new string[] {
            "Amateur\nLeague Low", "Amateur\nLeague Mid", "Amateur\nLeague High",
            "Intermediate\nLeague Low", "Intermediate\nLeague Mid", "Intermediate\nLeague High",
            "Expert\nLeague Low", "Expert\nLeague Mid", "Expert\nLeague High",
            "Pro\nLeague Low", "Pro\nLeague Mid", "Pro\nLeague High",
            "Elite\nLeague Low", "Elite\nLeague Mid", "Elite\nLeague High"
        };

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public readonly object Lock = new object();
        public State S;
        readonly string path;
        readonly long leagueSeconds;

        public Store(string path, long leagueSeconds)
        {
            this.path = Path.GetFullPath(path);
            this.leagueSeconds = leagueSeconds;
            S = File.Exists(this.path)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(this.path), Json) ?? new State()
                : new State();
            if (S.Config == null) S.Config = new Config();
            Save();
        }

        public string FilePath { get { return path; } }

        public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        public void Save()
        {
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(S, Json));
            File.Move(tmp, path, true);
        }

        /// <summary>Is the name used by an account other than skip, as key or display name?</summary>
        public bool NameTaken(string name, Account skip)
        {
            foreach (var kv in S.Accounts)
            {
                if (kv.Value == skip) continue;
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(kv.Value.DisplayName, name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public Account FindAccount(string key)
        {
            Account a;
            return key != null && S.Accounts.TryGetValue(key, out a) ? a : null;
        }

        public League FindLeague(long id) { return S.Leagues.FirstOrDefault(l => l.Id == id); }

        public bool Ended(League l) { return Now() >= l.Ends; }

        public List<Account> Members(League l)
        {
            return S.Accounts.Values.Where(a => a.LeagueId == l.Id).OrderBy(a => a.Id).ToList();
        }

        /// <summary>The oldest open league of that title (under 25 members, not ended), or a new one.</summary>
        public League OpenLeague(string title)
        {
            foreach (League l in S.Leagues.OrderBy(l => l.Id))
                if (l.Title == title && !Ended(l) && Members(l).Count < LeagueSize)
                    return l;
            long now = Now();
            League n = new League { Id = S.NextLeagueId++, Title = title, Created = now, Ends = now + leagueSeconds };
            S.Leagues.Add(n);
            return n;
        }

        /// <summary>Puts the account into an open league of the title; its baseline is its points now.</summary>
        public void Join(Account a, string title)
        {
            a.LeagueId = OpenLeague(title).Id;
            a.Baseline = a.LifetimePoints;
        }

        public Device DeviceFor(string deviceId)
        {
            Device d;
            if (!S.Devices.TryGetValue(deviceId, out d))
            {
                d = new Device();
                S.Devices[deviceId] = d;
            }
            return d;
        }
    }
}
