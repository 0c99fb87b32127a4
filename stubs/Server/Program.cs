// Stand-in for the game's servers: the CDN, the game API and Facebook's graph. State lives in memory, starting from seed.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
string dir = AppContext.BaseDirectory;
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(dir, "seed.json")),
	new JsonSerializerOptions(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip });
User me = seed.Me;
var users = seed.Players.ToDictionary(p => p.Id);
foreach (var p in seed.Players) p.FbScore = p.Level;
var battles = new List<Battle>();
byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR42mM4AQAAygDJNEIn8wAAAABJRU5ErkJggg==");

// CDN: the catalogue and the remote songs' files; the ?v= query is ignored.
app.MapGet("/dancingtiles/public/{*file}", (string file) =>
{
	string path = Path.Combine(dir, "cdn", file);
	return File.Exists(path) ? Results.File(File.ReadAllBytes(path), path.EndsWith(".json") ? "application/json" : "application/octet-stream") : Results.NotFound();
});

// Game API: every call is a form POST answered with {success, data | error}.
app.MapPost("/api/{name}", async (string name, HttpRequest req) =>
{
	var f = req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;
	lock (users) return Api(name, f);
});

// Graph, for the Facebook stand-in: the signed-in user is the seed's "me".
app.MapGet("/me", (HttpRequest req) => new { id = me.Id, name = me.Name, picture = new { data = new { url = $"http://{req.Host}/{me.Id}/picture?width=120&height=120" } } });
// Like /me above, these Graph routes read no access token and no fields parameter. The Graph API
// requires a token and returns only the fields asked for.
app.MapGet("/me/friends", () => { lock (users) return new { data = users.Values.Where(p => p.Friend).Select(p => new { id = p.Id, name = p.Name }).ToList() }; });
app.MapGet("/me/scores", () => { lock (users) return new { data = Scores(new[] { me }) }; });
app.MapPost("/me/scores", async (HttpRequest req) =>
{
	string score = req.HasFormContentType ? (await req.ReadFormAsync())["score"] : req.Query["score"];
	if (!int.TryParse(score, out int s)) return Results.BadRequest(new { error = new { message = "score missing" } });
	lock (users) me.FbScore = s;
	return Results.Json(new { success = true });
});
app.MapGet("/app/scores", () => { lock (users) return new { data = Scores(users.Values.Where(p => p.Friend).Append(me)) }; });
// Every known id gets the same image, and the width and height asked for are ignored. The Graph
// API serves each user's own picture at the size requested.
app.MapGet("/{id}/picture", (string id) => { lock (users) return id == me.Id || users.ContainsKey(id) ? Results.File(png, "image/png") : Results.NotFound(); });

app.Run();

IResult Api(string name, IFormCollection f)
{
	string uid = f["userID"].ToString(), song = f["songID"].ToString(), pid = f["playerId"].ToString();
	if (name is "updateUserInfo" or "updateUserScore" or "updateListScore" or "updateListOwnedMusic")
	{
		if (uid == "") return Fail("userID missing");
		if (!users.ContainsKey(uid)) users[uid] = new User { Id = uid };
	}
	users.TryGetValue(uid, out User u);
	long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	Battle b = battles.Find(x => x.BattleId == f["battleId"].ToString());
	Player bp = b?.Players.Find(x => x.Id == pid);
	if (name is "getBattleStatus" or "updateBattleScore" && bp == null) return Fail(b == null ? "Battle not found" : "Player not in battle");
	switch (name)
	{
		case "signinAnonymous":
			string localId = f["localId"].ToString();
			if (localId == "") return Fail("localId missing");
			return Ok(new { onlineId = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(localId)))[..16] });
		case "getUserInfo":
			return u == null ? Results.Json(new { success = true, @new = true }) : Results.Json(new { success = true, @new = false, data = Info(u) });
		case "updateUserInfo":
			if (f.ContainsKey("name")) u.Name = f["name"];
			if (int.TryParse(f["level"], out int level)) u.Level = level;
			if (int.TryParse(f["diamond"], out int diamond)) u.Diamond = diamond;
			if (f["remove_ads"] == "1") u.RemoveAds = true;
			if (f["is_premium"] == "1") u.IsPremium = true;
			return Ok(Info(u));
		case "updateUserScore":
			int.TryParse(f["userScore"], out int score);
			if (f["allowLower"] == "1" || score > u.Scores.GetValueOrDefault(song)) u.Scores[song] = score;
			return Results.Json(new { success = true, total_score = u.Total });
		case "getUserScore":
			return Ok(u == null ? 0 : u.Scores.GetValueOrDefault(song));
		case "updateListScore":
			foreach (string s in f["scoreList[]"])
			{
				int i = s.LastIndexOf(':');
				if (i > 0 && int.TryParse(s[(i + 1)..], out int v) && v > u.Scores.GetValueOrDefault(s[..i])) u.Scores[s[..i]] = v;
			}
			return Results.Json(new { success = true, total_score = u.Total });
		case "updateListOwnedMusic":
			foreach (string s in f["musicList[]"]) u.Owned.Add(s);
			return Ok(u.Owned.ToDictionary(s => s, s => true));
		case "getListOwnedMusic":
			return Ok(u == null ? new Dictionary<string, bool>() : u.Owned.ToDictionary(s => s, s => true));
		case "getGlobalLeaderboard_Song":
			// Players above the given score (the nearest 20) and at or below it (the first 20), and the rank that score takes.
			int.TryParse(f["startNum"], out int mine);
			var ranked = users.Values.Where(p => p.Scores.ContainsKey(song)).OrderByDescending(p => p.Scores[song]).ToList();
			int higher = ranked.Count(p => p.Scores[song] > mine);
			return Results.Json(new { success = true, rank = higher + 1, data_higher = Board(ranked.Take(higher).TakeLast(20), song), data_lower = Board(ranked.Skip(higher).Take(20), song) });
		case "getGlobalLeaderboard_Gerenal":
		case "testFunction_Jalnolio":
			// The top numRow by level then total score, and everyone at the last level shown, by total score.
			int rows = int.TryParse(f["numRow"], out int n) && n > 0 ? n : 20;
			var top = users.Values.OrderByDescending(p => p.Level).ThenByDescending(p => p.Total).Take(rows).ToList();
			int last = top.Count > 0 ? top[^1].Level : 0;
			return Results.Json(new { success = true, data_main = Board(top, null), data_sub = Board(users.Values.Where(p => p.Level == last).OrderByDescending(p => p.Total).Take(rows), null) });
		case "getFBLeaderboard_General":
			// The callers read the friends' entries straight from the top level.
			return Results.Json(Board(Friends(f), null));
		case "getFBLeaderboard_Song":
			return Results.Json(Board(Friends(f).Where(p => p.Scores.ContainsKey(song)), song));
		case "findBattle":
			if (pid == "") return Fail("playerId missing");
			// One battle at a time: a player loading or playing one (joined in the last 10 minutes) and not finished can't look for another.
			if (battles.Exists(x => now - x.LastPlayerJoinTime < 600000 && x.Players.Exists(p => p.Id == pid && p.DataReady && !p.Finished))) return Fail("You are already in a battle");
			// Open: fewer than four players, nobody loading yet, and the lobby countdown since the last join not over.
			b = battles.FindLast(x => x.Players.Count < 4 && !x.Players.Exists(p => p.DataReady)
				&& now - x.LastPlayerJoinTime < (x.Players.Count switch { 1 => 30, 2 => 15, 3 => 10, _ => 5 }) * 1000);
			if (b == null) battles.Add(b = new Battle { BattleId = "b" + (battles.Count + 1) });
			if (!b.Players.Exists(p => p.Id == pid))
			{
				b.Players.Add(new Player { Id = pid, FullName = f["fullName"].ToString(), ImgUrl = f["imgUrl"].ToString() });
				b.LastPlayerJoinTime = now;
			}
			return Ok(b);
		case "getBattleStatus":
			bp.DataReady = f["dataReady"] == "1";
			return Ok(b);
		case "updateBattleScore":
			if (int.TryParse(f["newScore"], out int ns)) bp.Score = Math.Max(bp.Score, ns);
			if (f["isFinish"] == "1") bp.Finished = true;
			return Ok(b);
	}
	return Results.Json(new { success = false, error = "Unknown call " + name }, statusCode: 404);
}

IResult Ok(object data) => Results.Json(new { success = true, data });
IResult Fail(string error) => Results.Json(new { success = false, error });
object Info(User u) => new { name = u.Name, level = u.Level, total_score = u.Total, remove_ads = u.RemoveAds, is_premium = u.IsPremium, diamond = u.Diamond };
Dictionary<string, object> Board(IEnumerable<User> list, string song) =>
	list.ToDictionary(p => p.Id, p => (object)new { name = p.Name, level = p.Level, score = song == null ? p.Total : p.Scores[song] });
IEnumerable<User> Friends(IFormCollection f) => f["friendList[]"].Distinct().Where(users.ContainsKey).Select(id => users[id]);
object Scores(IEnumerable<User> list) =>
	list.Where(p => p.FbScore != null).OrderByDescending(p => p.FbScore).Select(p => new { score = p.FbScore, user = new { id = p.Id, name = p.Name } }).ToList();

class Seed { public User Me { get; set; } public List<User> Players { get; set; } }

class User
{
	public string Id { get; set; }
	public string Name { get; set; } = "";
	public int Level { get; set; } = 1;
	public bool Friend { get; set; }
	public Dictionary<string, int> Scores { get; set; } = new();
	public int Diamond;
	public bool RemoveAds, IsPremium;
	public int? FbScore;
	public HashSet<string> Owned = new();
	public int Total => Scores.Values.Sum();
}

class Battle
{
	public string BattleId { get; set; }
	public List<Player> Players { get; set; } = new();
	public long LastPlayerJoinTime { get; set; }
}

class Player
{
	public string Id { get; set; }
	public string FullName { get; set; }
	public string ImgUrl { get; set; }
	public bool DataReady { get; set; }
	public int Score { get; set; }
	public bool Finished { get; set; }
}
