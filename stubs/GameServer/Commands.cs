// Stand-in for the game's server: what it keeps in memory and the answer to each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		// An entry is valid for this long (the client races at most 660 s of it); a result may arrive a little late.
		public const int EntrySeconds = 900;
		public const int SubmitGraceSeconds = 60;
		public const int TournamentSeconds = 24 * 3600;
		public const int TournamentWeather = 3;

		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		// Registration fields given back by userdata, in this order.
		private static readonly string[] UserDataKeys = { "email", "accepted", "firstname", "lastname", "male", "birthday", "birthmonth", "birthyear", "street", "streetno", "place", "postcode", "country" };

		// The achievement config: (id, level, weather, from, to) = rank from..to in a qualification of that weather
		// (the game's weather ids: 2 ice, 3 sun, 4 snow).
		private static readonly int[][] AchievementConfig =
		{
			new[] { 1, 1, 2, 1, 100 }, new[] { 1, 2, 2, 1, 10 }, new[] { 1, 3, 2, 1, 3 },
			new[] { 2, 1, 3, 1, 100 }, new[] { 2, 2, 3, 1, 10 }, new[] { 2, 3, 3, 1, 3 },
			new[] { 3, 1, 4, 1, 100 }, new[] { 3, 2, 4, 1, 10 }, new[] { 3, 3, 4, 1, 3 }
		};

		private readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<int, string> sessions = new Dictionary<int, string>();
		private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
		private readonly List<Result> results = new List<Result>();
		private readonly Dictionary<int, Tournament> tournaments = new Dictionary<int, Tournament>();
		private readonly Dictionary<int, Tournament> privateTournaments = new Dictionary<int, Tournament>();
		private readonly Dictionary<string, string> groups = new Dictionary<string, string>();
		private readonly Dictionary<string, List<string>> editionStats = new Dictionary<string, List<string>>();

		private Dictionary<string, Func<Call, string[]>> CreateHandlers()
		{
			return new Dictionary<string, Func<Call, string[]>>
			{
				{ "session", Session },
				{ "register", Register },
				{ "userdata", UserData },
				{ "profiledata", ProfileData },
				{ "profilesync", ProfileSync },
				{ "location", Location },
				{ "playerlocation", PlayerLocation },
				{ "facebookconnect", FacebookConnect },
				{ "getcompetitioncalendar", c => new[] { Str(Millis(Clock())) } },
				{ "stats_diga", EditionStats },
				{ "getachievementconfig", c => new[] { string.Concat(AchievementConfig.Select(Tuple)) } },
				{ "getachievements", Achievements },
				{ "competitionranks", CompetitionRanks },
				{ "startqualifyingmode", c => { Need(c); return new[] { string.Empty, string.Empty }; } },
				{ "starttournamentmode", StartTournament },
				{ "createprivatetournament", CreatePrivateTournament },
				{ "deleteprivatetournament", DeletePrivateTournament },
				{ "creategroup", CreateGroup },
				{ "findplayers", FindPlayers },
				{ "entry", NewEntry },
				{ "ghost", Ghost },
				{ "submitresult", SubmitResult },
				{ "ranking", Ranking },
				{ "updatefriendranking", FriendRanking },
				{ "getuncheckedgames", UncheckedGames },
				{ "setcheckedgame", CheckedGame }
			};
		}

		// register: without a session a new account, with one an update of the session's account.
		private string[] Register(Call c)
		{
			string nick = c.Get("nick") ?? string.Empty;
			string password = c.Get("password") ?? string.Empty;
			User u = c.User;
			if (u == null)
			{
				if (nick.Length == 0 || password.Length == 0 || string.IsNullOrEmpty(c.Get("email")))
					throw new Failure(WRONGARGUMENTS, "nick, password and email are required");
				if (nick.IndexOfAny(new[] { ',', '(', ')' }) >= 0)
					throw new Failure(WRONGARGUMENTS, "a nickname may not contain , ( )");
				if (users.ContainsKey(nick))
					throw new Failure(NICK_TAKEN, "nickname " + nick + " is taken");
				u = new User { Id = users.Count + 1, Nick = nick };
				users[nick] = u;
			}
			else if (nick.Length > 0 && !nick.Equals(u.Nick, StringComparison.OrdinalIgnoreCase))
				throw new Failure(WRONGARGUMENTS, "the nickname cannot be changed");

			if (password.Length > 0)
				u.Password = password;
			foreach (KeyValuePair<string, string> arg in c.Args)
				if (arg.Key != "nick" && arg.Key != "password")
					u.Data[arg.Key] = arg.Value;
			int location;
			if (c.Int("location", out location))
				u.Location = location;
			if (!string.IsNullOrEmpty(c.Get("edition")))
				u.Edition = c.Get("edition");
			return new string[0];
		}

		private string[] UserData(Call c)
		{
			User u = Need(c);
			return UserDataKeys.Select(key => u.Data.TryGetValue(key, out string value) ? value : string.Empty).ToArray();
		}

		private string[] ProfileData(Call c)
		{
			User u = Need(c);
			string property = (c.Get("property") ?? string.Empty).ToLowerInvariant();
			if (property.Length == 0 || c.Get("data") == null)
				throw new Failure(WRONGARGUMENTS, "property and data are required");
			u.Profile[property] = c.Get("data");
			return new string[0];
		}

		private string[] ProfileSync(Call c)
		{
			return Need(c).Profile.OrderBy(p => p.Key, StringComparer.Ordinal).SelectMany(p => new[] { p.Key, p.Value }).ToArray();
		}

		private string[] Location(Call c)
		{
			return new[] { Str(Need(c).Location) };
		}

		private string[] PlayerLocation(Call c)
		{
			Need(c).Location = c.Need("location");
			return new string[0];
		}

		private string[] FacebookConnect(Call c)
		{
			User u = Need(c);
			string id = c.Get("fbid");
			if (string.IsNullOrEmpty(id))
				throw new Failure(WRONGARGUMENTS, "fbid is required");
			foreach (User other in users.Values.Where(x => x.FacebookId == id))
				other.FacebookId = other.FacebookName = null;
			u.FacebookId = id;
			u.FacebookName = FromBase64(c.Get("fbname") ?? string.Empty);
			return new string[0];
		}

		private string[] EditionStats(Call c)
		{
			string edition = c.Get("edition") ?? string.Empty;
			if (!editionStats.ContainsKey(edition))
				editionStats[edition] = new List<string>();
			editionStats[edition].Add(c.Get("data") ?? string.Empty);
			return new string[0];
		}

		// getachievements: version (count of the player's results), (id,level) best level per id,
		// the config entries reached, and the same with the player's best rank in that weather.
		private string[] Achievements(Call c)
		{
			User u = c.Get("nick") != null ? FindUser(c.Get("nick")) : c.User;
			if (u == null)
				throw new Failure(WRONGNICKNAME, "unknown nickname");
			Dictionary<int, int> bestRank = new Dictionary<int, int>();
			foreach (string comp in results.Where(r => r.Nick == u.Nick && r.Comp.StartsWith("q:", StringComparison.Ordinal)).Select(r => r.Comp).Distinct())
			{
				Row row = Rank(comp).FirstOrDefault(r => r.User == u);
				int weather = int.Parse(comp.Split(':')[2], CultureInfo.InvariantCulture);
				if (row != null && (!bestRank.ContainsKey(weather) || row.Position < bestRank[weather]))
					bestRank[weather] = row.Position;
			}
			int[][] reached = AchievementConfig.Where(a => bestRank.ContainsKey(a[2]) && a[3] <= bestRank[a[2]] && bestRank[a[2]] <= a[4]).ToArray();
			string pairs = string.Concat(reached.GroupBy(a => a[0]).Select(g => Tuple(new[] { g.Key, g.Max(a => a[1]) })));
			string ranked = string.Concat(reached.Select(a => Tuple(a.Concat(new[] { bestRank[a[2]] }).ToArray())));
			return new[] { Str(results.Count(r => r.Nick == u.Nick)), pairs, string.Concat(reached.Select(Tuple)), ranked };
		}

		// competitionranks: per public tournament (id,qualified,best ms,rank); qualified = a valid
		// qualification result on the tournament's track and race class.
		private string[] CompetitionRanks(Call c)
		{
			User u = Need(c);
			StringBuilder list = new StringBuilder();
			foreach (Tournament t in tournaments.Values.OrderBy(t => t.Id))
			{
				bool qualified = results.Any(r => r.Nick == u.Nick && r.Verdict >= 0 && r.Comp.StartsWith("q:" + t.Track + ":", StringComparison.Ordinal) && r.Comp.EndsWith(":" + t.RaceClass, StringComparison.Ordinal));
				Row row = Rank("t:" + t.Id).FirstOrDefault(r => r.User == u);
				list.Append(list.Length > 0 ? "," : string.Empty).Append(Tuple(new[] { t.Id, qualified ? 1 : 0, row != null ? row.Result.Time : 0, row != null ? row.Position : 0 }));
			}
			return new[] { "(" + list + ")" };
		}

		// starttournamentmode: the running tournament of (trackid, raceclass), opened on the first request.
		private string[] StartTournament(Call c)
		{
			Need(c);
			int track = c.Need("trackid");
			int raceClass = c.Need("raceclass");
			DateTime now = Clock();
			Tournament t = tournaments.Values.FirstOrDefault(x => x.Track == track && x.RaceClass == raceClass && x.Start <= now && now < x.End);
			if (t == null)
			{
				t = new Tournament { Id = tournaments.Count + 1, Track = track, RaceClass = raceClass, Start = now, End = now.AddSeconds(TournamentSeconds) };
				tournaments[t.Id] = t;
			}
			return new[] { "Tournament " + t.Id, Str(t.Id), "track " + track + ", race class " + raceClass, "1", "0", string.Empty, Str(t.Track), Str(TournamentWeather), Str(t.Id), Str(Millis(t.Start)), Str(Millis(t.End)) };
		}

		private string[] CreatePrivateTournament(Call c)
		{
			User u = Need(c);
			int id = c.Need("tournamentid");
			int duration = c.Need("duration");
			long start;
			if (!long.TryParse(c.Get("starttime"), NumberStyles.Integer, CultureInfo.InvariantCulture, out start) || Array.IndexOf(new[] { 900, 1800, 3600, 7200, 14400 }, duration) < 0)
				throw new Failure(WRONGARGUMENTS, "bad starttime or duration");
			if (privateTournaments.ContainsKey(id))
				throw new Failure(WRONGARGUMENTS, "private tournament " + id + " exists");
			DateTime begin = Epoch.AddMilliseconds(start);
			privateTournaments[id] = new Tournament { Id = id, Owner = u.Nick, Start = begin, End = begin.AddSeconds(duration), Properties = c.Get("properties") };
			return new string[0];
		}

		private string[] DeletePrivateTournament(Call c)
		{
			User u = Need(c);
			int id = c.Need("ptid");
			Tournament t;
			if (!privateTournaments.TryGetValue(id, out t))
				throw new Failure(NOTOURNAMENT, "no private tournament " + id);
			if (t.Owner != u.Nick)
				throw new Failure(NOTAUTHORIZED, "not the owner of private tournament " + id);
			privateTournaments.Remove(id);
			return new string[0];
		}

		private string[] CreateGroup(Call c)
		{
			User u = Need(c);
			string name = FromBase64(c.Get("groupname") ?? string.Empty);
			if (name.Length == 0)
				throw new Failure(WRONGARGUMENTS, "groupname is required");
			if (groups.ContainsKey(name))
				throw new Failure(GROUP_EXISTS, "group " + name + " exists");
			groups[name] = u.Nick;
			return new string[0];
		}

		private string[] FindPlayers(Call c)
		{
			Need(c);
			string pattern = c.Get("pattern") ?? string.Empty;
			IEnumerable<User> found = users.Values.Where(x => x.Nick.Contains(pattern, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Nick, StringComparer.OrdinalIgnoreCase);
			return new[] { "(" + string.Join(",", found.Select(x => "(" + x.Id + "," + x.Nick + ")")) + ")" };
		}

		// entry: a new entry id for the competition and the seconds it stays valid.
		private string[] NewEntry(Call c)
		{
			User u = Need(c);
			Tournament t;
			string comp = Competition(c, true, out t);
			DateTime now = Clock();
			DateTime deadline = now.AddSeconds(EntrySeconds);
			if (t != null && t.End < deadline)
				deadline = t.End;
			Entry e = new Entry { Id = entries.Count + 1, Comp = comp, Nick = u.Nick, Deadline = deadline };
			entries[e.Id] = e;
			return new[] { Str(e.Id), Str((int)Math.Ceiling((deadline - now).TotalSeconds)) };
		}

		// ghost: the replay of one ranked player (mode NEXT, BEST, RANK, NAME or TIME with param) and its ranking entry.
		private string[] Ghost(Call c)
		{
			User u = Need(c);
			Tournament t;
			List<Row> rows = Rank(Competition(c, false, out t));
			string mode = (c.Get("mode") ?? string.Empty).ToUpperInvariant();
			string param = c.Get("param") ?? string.Empty;
			int number;
			if (int.TryParse(mode, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= 0 && number <= 4)
				mode = new[] { "NEXT", "BEST", "RANK", "NAME", "TIME" }[number];
			Row pick = null;
			if (rows.Count > 0)
			{
				if (mode == "BEST")
					pick = rows[0];
				else if (mode == "RANK" && int.TryParse(param, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
					pick = rows[Math.Clamp(number, 1, rows.Count) - 1];
				else if (mode == "NAME")
					pick = rows.FirstOrDefault(r => r.User.Nick.Equals(param.Trim(), StringComparison.OrdinalIgnoreCase));
				else if (mode == "TIME" && TryParseTime(param, out number))
					pick = rows.OrderBy(r => Math.Abs((long)r.Result.Time - number)).First();
				else if (mode == "NEXT")
				{
					int own = rows.FindIndex(r => r.User == u);
					pick = rows[own < 0 ? rows.Count - 1 : Math.Max(own - 1, 0)];
				}
				else
					throw new Failure(WRONGARGUMENTS, "bad ghost mode " + mode + " or param " + param);
			}
			return pick == null ? new[] { string.Empty, "()" } : new[] { pick.Result.Data, List(new[] { pick }) };
		}

		// submitresult: credit (entry id), data (the replay as sent), time (ms).
		private string[] SubmitResult(Call c)
		{
			User u = Need(c);
			int credit = c.Need("credit");
			int time = c.Need("time");
			string data = c.Get("data");
			if (time <= 0 || string.IsNullOrEmpty(data))
				throw new Failure(WRONGARGUMENTS, "time and data are required");
			Entry e;
			if (!entries.TryGetValue(credit, out e) || e.Nick != u.Nick || e.Used)
				throw new Failure(INVALIDCREDIT, "invalid entry " + credit);
			DateTime now = Clock();
			if (now > e.Deadline.AddSeconds(SubmitGraceSeconds))
				throw new Failure(ILLEGALTIMESTAMP, "entry " + credit + " has expired");
			e.Used = true;

			Row before = Rank(e.Comp).FirstOrDefault(r => r.User == u);
			Result result = new Result { Id = results.Count + 1, Comp = e.Comp, Nick = u.Nick, Time = time, Data = data, Seq = results.Count(r => r.Comp == e.Comp) + 1 };
			results.Add(result);
			Row after = Rank(e.Comp).First(r => r.User == u);

			string message = before == null || time < before.Result.Time ? "New best time " + FormatTime(time) + ", rank " + after.Position + "." : string.Empty;
			IEnumerable<int> counted = e.Comp.StartsWith("q:", StringComparison.Ordinal)
				? tournaments.Values.Where(t => t.Start <= now && now < t.End && e.Comp.StartsWith("q:" + t.Track + ":", StringComparison.Ordinal) && e.Comp.EndsWith(":" + t.RaceClass, StringComparison.Ordinal)).Select(t => t.Id)
				: new[] { int.Parse(e.Comp.Substring(2), CultureInfo.InvariantCulture) };
			return new[] { string.Empty, "()", message, "(" + string.Join(",", counted) + ")", "(" + after.Position + ")" };
		}

		// ranking: online (all) and other (same edition and location) ranks, count rows each (the player's row last if below).
		private string[] Ranking(Call c)
		{
			User u = Need(c);
			Tournament t;
			List<Row> rows = Rank(Competition(c, false, out t));
			int count;
			if (!c.Int("count", out count) || count <= 0)
				count = 9;
			string other = "()";
			if (c.Get("locationmode") == "1")
				other = List(Window(Renumber(rows.Where(r => r.User.Edition == u.Edition && r.User.Location == u.Location)), count, u));
			return new[] { List(Window(rows, count, u)), other };
		}

		// updatefriendranking: the players whose Facebook id is in fbfriends, with their overall ranks and ranked among themselves.
		private string[] FriendRanking(Call c)
		{
			Need(c);
			Tournament t;
			List<Row> rows = Rank(Competition(c, false, out t));
			HashSet<string> ids = new HashSet<string>((c.Get("fbfriends") ?? string.Empty).Trim('(', ')').Split(',').Where(x => x.Length > 0));
			List<Row> friends = rows.Where(r => r.User.FacebookId != null && ids.Contains(r.User.FacebookId)).ToList();
			return new[] { List(friends), List(Renumber(friends)), Str(friends.Count) };
		}

		// getuncheckedgames: results not yet checked, from position on, at most max: ((gameid,position,time,nick,data),...).
		private string[] UncheckedGames(Call c)
		{
			Need(c);
			Tournament t;
			string comp = Competition(c, false, out t);
			int max = c.Need("max");
			int position;
			c.Int("position", out position);
			IEnumerable<Result> open = results.Where(r => r.Comp == comp && r.Verdict == 0 && r.Seq >= position).OrderBy(r => r.Seq).Take(Math.Max(max, 0));
			return new[] { "(" + string.Join(",", open.Select(r => "(" + r.Id + "," + r.Seq + "," + r.Time + "," + r.Nick + "," + r.Data + ")")) + ")" };
		}

		// setcheckedgame: gameid, result (2 valid, -1 rejected), message, nick; a rejected result leaves rankings and ghosts.
		private string[] CheckedGame(Call c)
		{
			Need(c);
			Tournament t;
			string comp = Competition(c, false, out t);
			int id = c.Need("gameid");
			int verdict = c.Need("result");
			Result r = results.FirstOrDefault(x => x.Id == id);
			string nick = c.Get("nick");
			if (r == null || r.Comp != comp || (!string.IsNullOrEmpty(nick) && nick != r.Nick) || verdict == 0)
				throw new Failure(WRONGARGUMENTS, "no game " + id + " in this competition, or no verdict");
			r.Verdict = verdict;
			r.Message = c.Get("message") ?? string.Empty;
			return new string[0];
		}

		private User Need(Call c)
		{
			if (c.User == null)
				throw new Failure(NOTAUTHORIZED, "not logged in");
			return c.User;
		}

		private User FindUser(string nick)
		{
			User u;
			return nick != null && users.TryGetValue(nick, out u) ? u : null;
		}

		// The competition of a command: tournamentid (with private=1 a private one) or trackid, weatherid, raceclass.
		private string Competition(Call c, bool running, out Tournament t)
		{
			t = null;
			if (!c.Args.ContainsKey("tournamentid"))
				return "q:" + c.Need("trackid") + ":" + c.Need("weatherid") + ":" + c.Need("raceclass");
			int id = c.Need("tournamentid");
			string flag = c.Get("private") ?? string.Empty;
			bool isPrivate = flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase);
			if (!(isPrivate ? privateTournaments : tournaments).TryGetValue(id, out t))
				throw new Failure(NOTOURNAMENT, "no tournament " + id);
			DateTime now = Clock();
			if (running && !(t.Start <= now && now < t.End))
				throw new Failure(NOTOURNAMENT, "tournament " + id + " is not running");
			return (isPrivate ? "p:" : "t:") + id;
		}

		// The ranking of a competition: each player's best valid result, by time, then by who was first.
		private List<Row> Rank(string comp)
		{
			return Renumber(results.Where(r => r.Comp == comp && r.Verdict >= 0)
				.GroupBy(r => r.Nick)
				.Select(g => new Row { Result = g.OrderBy(r => r.Time).ThenBy(r => r.Id).First(), User = users[g.Key] })
				.OrderBy(r => r.Result.Time).ThenBy(r => r.Result.Id));
		}

		private static List<Row> Renumber(IEnumerable<Row> rows)
		{
			List<Row> list = rows.Select(r => new Row { Result = r.Result, User = r.User }).ToList();
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Position = i + 1;
				list[i].Total = list.Count;
			}
			return list;
		}

		private static List<Row> Window(List<Row> rows, int count, User u)
		{
			List<Row> top = rows.Take(count).ToList();
			Row own = rows.FirstOrDefault(r => r.User == u);
			if (own != null && !top.Contains(own) && top.Count > 0)
				top[top.Count - 1] = own;
			return top;
		}

		// A ranking list as the client's DelimitedReader reads it: ((position,nick,edition,location,time,percentage,socialnick),...).
		private static string List(IEnumerable<Row> rows)
		{
			return "(" + string.Join(",", rows.Select(r => "(" + r.Position + "," + r.User.Nick + "," + Plain(r.User.Edition) + "," + r.User.Location + "," + r.Result.Time + ","
				+ (int)Math.Ceiling(100.0 * r.Position / r.Total) + "," + Plain(r.User.FacebookName) + ")")) + ")";
		}

		private static string Plain(string text)
		{
			return new string((text ?? string.Empty).Where(ch => ch != ',' && ch != '(' && ch != ')').ToArray());
		}

		private static string Tuple(int[] values)
		{
			return "(" + string.Join(",", values) + ")";
		}

		private static string Str(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static long Millis(DateTime utc)
		{
			return (long)(utc - Epoch).TotalMilliseconds;
		}

		private static string FormatTime(int ms)
		{
			return (ms / 60000) + ":" + (ms / 1000 % 60).ToString("00", CultureInfo.InvariantCulture) + "." + (ms % 1000).ToString("000", CultureInfo.InvariantCulture);
		}

		// A ghost time as the client's input has it: "m:ss.f" (or seconds).
		private static bool TryParseTime(string text, out int ms)
		{
			string[] parts = text.Trim().Split(':');
			double minutes = 0, seconds;
			ms = 0;
			if (parts.Length > 2 || (parts.Length == 2 && !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out minutes))
				|| !double.TryParse(parts[parts.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				return false;
			ms = (int)Math.Round((minutes * 60 + seconds) * 1000);
			return true;
		}

		private static string FromBase64(string text)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(text));
			}
			catch (FormatException)
			{
				return text;
			}
		}

		private sealed class User
		{
			public int Id;
			public string Nick;
			public string Password;
			public string Edition = string.Empty;
			public int Location;
			public string FacebookId;
			public string FacebookName;
			public Dictionary<string, string> Data = new Dictionary<string, string>();
			public Dictionary<string, string> Profile = new Dictionary<string, string>();
		}

		private sealed class Entry
		{
			public int Id;
			public string Comp;
			public string Nick;
			public DateTime Deadline;
			public bool Used;
		}

		private sealed class Result
		{
			public int Id;
			public int Seq;
			public string Comp;
			public string Nick;
			public int Time;
			public string Data;
			public int Verdict;
			public string Message;
		}

		private sealed class Tournament
		{
			public int Id;
			public int Track;
			public int RaceClass;
			public DateTime Start;
			public DateTime End;
			public string Owner;
			public string Properties;
		}

		private sealed class Row
		{
			public int Position;
			public int Total;
			public Result Result;
			public User User;
		}
	}
}
