// Stand-in for the Belvinia backend (the game server). Not a rebuilt backend: it answers only the paths and JSON
// shapes that the SDK's request factories (006, 007) send and its entity factories (005) read, keeping accounts,
// sessions, profiles, inventories, relations, scores, messages and transactions in memory for the run.
//
// Start:  dotnet BelviniaServer.dll --urls http://127.0.0.1:PORT [--data DIR] [--public-url URL]
//   --data DIR       (env BELVINIA_DATA) content folder; default: the first data/ found walking up from the cwd.
//   --public-url URL (env BELVINIA_PUBLIC_URL) base written into File paths and async Locations; default: the
//                    scheme://host of each request. Prints "BelviniaServer ready on <url>" once listening.
//
// Content (data/), in its plainest form:
//   resources/<label>.json  one resource as the SDK reads it: {"resource_type": "Setting"|"Item"|"File"|...,
//                           "label", "version", "properties": {}, "content": ...}; "id" defaults to the label.
//                           Setting content is {"type": "<SettingDataType>", "data": ...}; a profile template's
//                           {"properties": {...}, "inventory": {label: qty}} (the new profile's starting items); Item content {"name",
//                           "price": [...], ...}. A File names its bytes with "file": "<name under files/>" and is
//                           answered with "path": "<public url>/files/<name>". Files sharing a label with other
//                           "version"s: ?version=N picks the highest version <= N.
//   files/<name>            file bytes (spreadsheets, nets, bundles, zips), served at GET /files/<name>.
//                           GAME_INITIALIZATION, the zip the start reads at once, is made from the resources.
//   maintenance.json        optional planned platform maintenance {"start_time", "end_time"} (GET /maintenance/{game}).
//   clans/<id>.json, leaderboards/<name>.json   optional seeds: {id, name, properties, members: [profile ids]}, {id, name, type}.
//
// Wire rules: JSON, snake_case keys, ISO dates; session = header "Authorization: <session id>"; a GET of one
// entity answers a one-element array; counts and /utils/time answer plain text; errors answer
// {"type": "/undefined-object", "title", "status", "detail"}. Test-only knobs live under /_test (fault injection,
// session expiry, request log); /_async serves the 202 + Location polling they trigger.

using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

var argv = args.ToList();
string Opt(string name, string env)
{
    int i = argv.IndexOf(name);
    return i >= 0 && i + 1 < argv.Count ? argv[i + 1] : Environment.GetEnvironmentVariable(env);
}

var dataDir = Opt("--data", "BELVINIA_DATA") ?? FindData();
var publicUrl = Opt("--public-url", "BELVINIA_PUBLIC_URL")?.TrimEnd('/');
var st = new Store();
st.Load(dataDir);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

string Base(HttpContext c) => publicUrl ?? c.Request.Scheme + "://" + c.Request.Host;

// request log, fault injection (test knob), and errors thrown by handlers answered in the error shape
app.Use(async (c, next) =>
{
    var path = c.Request.Path.Value ?? "";
    var fault = path.StartsWith("/_") ? null : st.TakeFault(c.Request.Method, path);
    try
    {
        if (fault == null) await Guard(c, next);
        else if (fault.Status == 0) c.Abort();
        else if (fault.Status == 202) await RunAsync(c, next, fault.Polls);
        else await Err(fault.Status, ErrorType(fault.Status), "Injected fault").ExecuteAsync(c);
    }
    finally { st.LogRequest($"{c.Request.Method} {path}{c.Request.QueryString} -> {(fault?.Status == 0 ? 0 : c.Response.StatusCode)}"); }
});

async Task Guard(HttpContext c, RequestDelegate next)
{
    try { await next(c); }
    catch (Exception e) when (!c.Response.HasStarted && e is JsonException or FormatException or InvalidOperationException or BadHttpRequestException or KeyNotFoundException)
    {
        await Err(400, "/invalid-parameters", "Invalid parameters", e.Message).ExecuteAsync(c);
    }
}

// 202 fault: the request is executed now, its answer is kept and handed out through the async poll
async Task RunAsync(HttpContext c, RequestDelegate next, int polls)
{
    var original = c.Response.Body;
    using var buffer = new MemoryStream();
    c.Response.Body = buffer;
    await Guard(c, next);
    c.Response.Body = original;
    var id = st.AddAsync(new AsyncOp { Status = c.Response.StatusCode, Body = Encoding.UTF8.GetString(buffer.ToArray()), Polls = polls });
    c.Response.Headers.ContentLength = null;
    c.Response.StatusCode = 202;
    c.Response.ContentType = "application/json";
    c.Response.Headers.Location = Base(c) + "/_async/" + id;
    await c.Response.WriteAsync("{}");
}

app.MapGet("/_async/{id}", (string id, HttpContext c) =>
{
    var op = st.GetAsync(id);
    if (op == null) return NotFound("async operation");
    lock (st)
    {
        if (op.Polls > 0)
        {
            op.Polls--;
            c.Response.Headers.Location = Base(c) + "/_async/" + id;
            return J(new JsonObject { ["status"] = "pending" });
        }
    }
    if (op.Status == 200 || op.Status == 201)
    {
        c.Response.Headers.Location = Base(c) + "/_async/" + id + (op.Status == 201 ? "/result" : "/success");
        return J(new JsonObject { ["status"] = "ready" });
    }
    var error = ParseOrNull(op.Body) as JsonObject ?? new JsonObject { ["type"] = ErrorType(op.Status), ["title"] = "Error", ["status"] = op.Status };
    return J(new JsonObject { ["status"] = "error", ["error"] = error });
});
app.MapGet("/_async/{id}/result", (string id) =>
{
    var op = st.GetAsync(id);
    if (op == null || op.Status != 201) return NotFound("async result");
    var node = ParseOrNull(op.Body);
    return J(node is JsonArray ? node : new JsonArray(node));
});
app.MapGet("/_async/{id}/success", (string id) => st.GetAsync(id) == null ? NotFound("async result") : Results.Ok());

app.MapPost("/_test/faults", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    var f = new Fault
    {
        Path = Str(b["path"]) ?? "/", Method = Str(b["method"]), Status = Int(b["status"], 500),
        Count = Int(b["count"], 1), Polls = Int(b["polls"], 1),
    };
    lock (st) st.Faults.Add(f);
    return Results.Ok();
});
app.MapDelete("/_test/faults", () => { lock (st) st.Faults.Clear(); return Results.Ok(); });
app.MapPost("/_test/clans", async (HttpContext c) => { var b = await Body(c.Request); lock (st) { st.Clans.RemoveAll(x => Str(x["id"]) == Str(b["id"])); st.Clans.Add(b); } return Results.Ok(); });
app.MapPost("/_test/expire-sessions", () => { lock (st) st.Sessions.Clear(); return Results.Ok(); });
app.MapGet("/_test/log", () => { lock (st) return Results.Text(string.Join("\n", st.Log) + "\n"); });

// ---- routes that need a session: header Authorization = a known session id, else 403
var S = app.MapGroup("").AddEndpointFilter(async (ctx, next) => Sess(ctx.HttpContext) == null
    ? Err(403, "/illegal-access", "Illegal Access", "missing or unknown session") : await next(ctx));

JsonObject Sess(HttpContext c)
{
    var token = c.Request.Headers.Authorization.ToString();
    lock (st) return token.Length > 0 && st.Sessions.TryGetValue(token, out var s) ? s : null;
}

// ---- utils
app.MapGet("/utils/time", () => Results.Text(Now(), "text/plain"));
app.MapGet("/version", () => J(new JsonObject { ["version"] = "2.9.5", ["api_version"] = "2.9.5" }));

// the platform's planned maintenance window: data/maintenance.json ({"start_time", "end_time"}), else {} (none)
app.MapGet("/maintenance/{game}", () =>
{
    var file = dataDir == null ? null : Path.Combine(dataDir, "maintenance.json");
    return file != null && File.Exists(file) ? Results.Text(File.ReadAllText(file), "application/json") : J(new JsonObject());
});

// ---- accounts and sessions
app.MapPost("/accounts/tmp", () =>
{
    lock (st) return Created(st.NewAccount("tmp_" + NewId()[..12] + "@tmp.belvinia", NewId()[..16], null), true);
});
app.MapPost("/accounts", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    string email = Str(b["email"] ?? b["email_address"]), password = Str(b["password"]);
    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Err(400, "/invalid-parameters", "Invalid parameters", "email and password are required");
    lock (st)
    {
        if (st.Accounts.Values.Any(a => Str(a["email"]) == email)) return Err(409, "/invalid-operation", "Invalid Operation", "account exists");
        return Created(st.NewAccount(email, password, Str(b["application_id"])), true);
    }
});
S.MapPut("/accounts", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        if (!st.Accounts.TryGetValue(Str(b["id"]) ?? "", out var a)) return NotFound("account");
        if (Str(Sess(c)["account_id"]) != Str(a["id"])) return Err(403, "/illegal-access", "Illegal Access", "not your account");
        foreach (var key in new[] { "email", "password" }) if (b[key] != null) a[key] = b[key].DeepClone();
        if (b["email_address"] != null) a["email"] = b["email_address"].DeepClone();
        return Results.Ok();
    }
});
S.MapDelete("/accounts/{id}", (string id, HttpContext c) =>
{
    lock (st)
    {
        if (!st.Accounts.ContainsKey(id)) return NotFound("account");
        if (Str(Sess(c)["account_id"]) != id) return Err(403, "/illegal-access", "Illegal Access", "not your account");
        st.Accounts.Remove(id);
        foreach (var s in st.Sessions.Where(kv => Str(kv.Value["account_id"]) == id).ToList()) st.Sessions.Remove(s.Key);
        return Results.Ok();
    }
});

app.MapPost("/sessions", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    string provider = Str(b["oauth_provider_name"] ?? b["provider_name"] ?? b["provider"]), token = Str(b["access_token"]);
    lock (st)
    {
        JsonObject account;
        if (provider != null && token != null)
        {
            var userId = Str(b["user_id"]) ?? token;
            var auth = st.OAuths.FirstOrDefault(o => Str(o["provider_name"]) == provider && Str(o["user_id"]) == userId);
            // opened while another session is logged in ("session_id"): a user new to the game becomes that session's
            // account's, and a merge's end ("merge": true) moves a known user there
            var loggedIn = st.Sessions.GetValueOrDefault(Str(b["session_id"]) ?? "");
            if (auth != null && loggedIn != null && Str(b["merge"]) == "true") auth["account_id"] = Str(loggedIn["account_id"]);
            if (auth == null)
            {
                account = loggedIn != null ? st.Accounts.GetValueOrDefault(Str(loggedIn["account_id"])) : st.NewAccount(null, null, Str(b["application_id"]));
                st.OAuths.Add(auth = new JsonObject
                {
                    ["id"] = NewId(), ["account_id"] = account["id"]!.DeepClone(), ["application_id"] = Str(b["application_id"]),
                    ["created"] = Now(), ["provider_name"] = provider, ["user_id"] = userId, ["user_name"] = Str(b["user_name"]), ["properties"] = new JsonObject(),
                });
            }
            account = st.Accounts.GetValueOrDefault(Str(auth["account_id"]));
        }
        else
        {
            string email = Str(b["email"] ?? b["email_address"]), password = Str(b["password"]);
            account = st.Accounts.Values.FirstOrDefault(a => email != null && Str(a["email"]) == email && Str(a["password"]) == password);
        }
        if (account == null) return Err(403, "/illegal-access", "Illegal Access", "invalid credentials");
        var session = new JsonObject
        {
            ["id"] = NewId(), ["account_id"] = Str(account["id"]), ["application_id"] = Str(b["application_id"]),
            ["creation_time"] = Now(), ["properties"] = new JsonObject(),
        };
        if (provider != null && token != null)
        {
            session["access_token"] = token;
            session["properties"] = new JsonObject { ["access_token"] = token, ["oauth_provider_name"] = provider };
        }
        st.Sessions[Str(session["id"])] = session;
        return Created(session);
    }
});
S.MapGet("/sessions/{app}/{id}", (string app, string id) => { lock (st) return st.Sessions.TryGetValue(id, out var s) ? One(s) : NotFound("session"); });

app.MapGet("/oauth/{app}", (HttpContext c) => { lock (st) return Many(Page(st.OAuths.Where(o => Matches(o, c.Request.Query)), c.Request.Query)); });

// ---- profiles
S.MapPost("/profiles", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    var s = Sess(c);
    lock (st)
    {
        var p = new JsonObject
        {
            ["id"] = NewId(), ["account_id"] = Str(b["account_id"]) ?? Str(s["account_id"]),
            ["application_id"] = Str(b["application_id"]) ?? Str(s["application_id"]), ["name"] = Str(b["name"]) ?? "",
            ["template_label"] = Str(b["template_label"]), ["properties"] = new JsonObject(),
            ["creation_time"] = Now(), ["update_time"] = Now(),
        };
        var template = p["template_label"] == null ? null : st.FindResource(Str(p["template_label"]), null);
        if (p["template_label"] != null && template == null) return NotFound("profile template");
        var fromTemplate = template?["content"] as JsonObject;
        Merge((JsonObject)p["properties"], fromTemplate?["properties"] as JsonObject ?? fromTemplate ?? template?["properties"] as JsonObject);
        Merge((JsonObject)p["properties"], b["properties"] as JsonObject);
        if (fromTemplate?["inventory"] is JsonObject startItems) st.AddItems(Str(p["id"]), startItems);
        st.Profiles[Str(p["id"])] = p;
        return Created(p);
    }
});
S.MapGet("/profiles/{app}/count", (HttpContext c) => { lock (st) return CountText(st.Profiles.Values.Where(p => Matches(p, c.Request.Query))); });
S.MapGet("/profiles/{app}/{id}", (string id) => { lock (st) return st.Profiles.TryGetValue(id, out var p) ? One(p) : NotFound("profile"); });
S.MapGet("/profiles/{app}", (HttpContext c) => { lock (st) return Many(Page(st.Profiles.Values.Where(p => Matches(p, c.Request.Query)), c.Request.Query)); });
S.MapPut("/profiles", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        if (!st.Profiles.TryGetValue(Str(b["id"]) ?? "", out var p)) return NotFound("profile");
        foreach (var kv in b)
            if (kv.Key == "properties" && kv.Value is JsonObject changed) Merge((JsonObject)p["properties"], changed);
            else if (kv.Key is not ("id" or "account_id" or "application_id" or "creation_time" or "update_time" or "template_label") && kv.Value != null)
                p[kv.Key] = kv.Value.DeepClone();
        p["update_time"] = Now();
        return Results.Ok();
    }
});
S.MapDelete("/profiles/{id}", (string id) => { lock (st) return st.Profiles.Remove(id) ? Results.Ok() : NotFound("profile"); });

// periodic rewards: /profiles/{app}/{pid}/daily_reward | hourly_reward (+ _progress, _reset)
S.MapPost("/profiles/{app}/{pid}/{kind}", (string app, string pid, string kind, HttpContext c) =>
{
    if (kind != "daily_reward" && kind != "hourly_reward") return NotFound("route");
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var profile)) return NotFound("profile");
        var now = DateTime.UtcNow;
        var period = PeriodStart(kind, now);
        st.Periodic.TryGetValue(pid + kind, out var state);
        if (state.Count > 0 && state.Last >= period) return Err(409, "/invalid-operation", "Invalid Operation", "reward already claimed in this period");
        var day = state.Count > 0 && state.Last >= PeriodStart(kind, period.AddTicks(-1)) ? state.Count + 1 : 1;
        st.Periodic[pid + kind] = (day, now);
        var reward = RewardFor(st.FindResource(kind, null), day);
        st.AddItems(pid, reward);
        var tx = st.AddTransaction(kind == "daily_reward" ? "DailyReward" : "HourlyReward", profile, app,
            new JsonObject { ["day"] = day, ["reward"] = reward.DeepClone() });
        return Created(tx);
    }
});
S.MapGet("/profiles/{app}/{pid}/{kind}", (string pid, string kind) =>
{
    var type = kind.Replace("_progress", "").Replace("_reset", "");
    if (type != "daily_reward" && type != "hourly_reward" || type == kind) return NotFound("route");
    lock (st)
    {
        if (!st.Profiles.ContainsKey(pid)) return NotFound("profile");
        st.Periodic.TryGetValue(pid + type, out var state);
        if (kind.EndsWith("_progress")) return Results.Text(state.Count.ToString(CultureInfo.InvariantCulture));
        var next = PeriodStart(type, DateTime.UtcNow).Add(type == "daily_reward" ? TimeSpan.FromDays(1) : TimeSpan.FromHours(1));
        return J(new JsonObject { ["next_reset"] = Iso(next) });
    }
});

// ---- resources (no session needed to read)
app.MapGet("/resources/{app}/{key}", (string app, string key, HttpContext c) =>
{
    uint? version = uint.TryParse(c.Request.Query["version"], out var v) ? v : null;
    lock (st)
    {
        var r = st.FindResource(key, version);
        return r == null ? NotFound("resource " + key) : One(Render(r, app, c));
    }
});
app.MapGet("/resources/{app}", (string app, HttpContext c) =>
{
    lock (st) return Many(Page(st.Resources.Where(r => Matches(r, c.Request.Query)), c.Request.Query).Select(r => Render(r, app, c)));
});
S.MapPost("/resources", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    if (b["resource_type"] == null && b["type"] != null) b["resource_type"] = b["type"].DeepClone();
    var label = Str(b["label"]);
    if (string.IsNullOrEmpty(label) || b["resource_type"] == null) return Err(400, "/invalid-parameters", "Invalid parameters", "label and type are required");
    lock (st)
    {
        if (st.Resources.Any(r => Str(r["label"]) == label && Str(r["version"]) == Str(b["version"]))) return Err(409, "/invalid-operation", "Invalid Operation", "resource exists");
        b["id"] = NewId();
        b["created_by"] = Str(Sess(c)["account_id"]);
        b["application_id"] ??= Str(Sess(c)["application_id"]);
        b["creation_time"] = Now();
        b["update_time"] = Now();
        st.Resources.Add(b);
        return Created(Render(b, Str(b["application_id"]), c));
    }
});
S.MapPut("/resources", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        var r = st.Resources.FirstOrDefault(x => Str(x["id"]) == Str(b["id"]));
        if (r == null) return NotFound("resource");
        foreach (var kv in b) if (kv.Key is not ("id" or "creation_time" or "created_by") && kv.Value != null) r[kv.Key] = kv.Value.DeepClone();
        r["update_time"] = Now();
        return Results.Ok();
    }
});
S.MapDelete("/resources/{id}", (string id) => { lock (st) return st.Resources.RemoveAll(r => Str(r["id"]) == id) > 0 ? Results.Ok() : NotFound("resource"); });
S.MapPost("/resources/{id}", async (string id, HttpContext c) =>
{
    var form = await c.Request.ReadFormAsync();
    byte[] bytes;
    if (form.Files["content"] is { } file) { using var ms = new MemoryStream(); await file.CopyToAsync(ms); bytes = ms.ToArray(); }
    else if (form.ContainsKey("content")) bytes = Encoding.UTF8.GetBytes(form["content"].ToString());
    else return Err(400, "/invalid-parameters", "Invalid parameters", "form field 'content' is missing");
    lock (st)
    {
        var r = st.Resources.FirstOrDefault(x => Str(x["id"]) == id);
        if (r == null) return NotFound("resource");
        var name = Str(r["label"]);
        st.Files[name] = bytes;
        r["file"] = name;
        r["update_time"] = Now();
        return Created(Render(r, Str(r["application_id"]), c));
    }
});
app.MapGet("/files/{**name}", (string name) =>
{
    byte[] bytes;
    lock (st) st.Files.TryGetValue(name, out bytes);
    if (bytes == null && st.FilesDir != null)
    {
        var full = Path.GetFullPath(Path.Combine(st.FilesDir, name));
        if (full.StartsWith(st.FilesDir) && File.Exists(full)) bytes = File.ReadAllBytes(full);
    }
    if (bytes == null && name == "GAME_INITIALIZATION") lock (st) bytes = st.InitializationZip();
    if (bytes == null) return NotFound("file " + name);
    return Results.Bytes(bytes, new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream");
});

// ---- leagues
app.MapGet("/leagues/{app}/configuration", (string app, HttpContext c) =>
{
    uint? version = uint.TryParse(c.Request.Query["version"], out var v) ? v : null;
    lock (st)
    {
        var r = st.Resources.Where(x => Str(x["resource_type"]) == "LeaguesConfiguration").Select(x => st.FindResource(Str(x["label"]), version)).FirstOrDefault(x => x != null);
        return r == null ? NotFound("leagues configuration") : J(Render(r, app, c));
    }
});

// the running league season: a weekly leaderboard; league = the configuration's league holding the profile's rating
S.MapGet("/leagues/{app}/leaderboard", () => J(Season()));
S.MapGet("/leagues/{app}/profiles/{pid}", (string pid) =>
{
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var p)) return NotFound("profile");
        var league = LeagueOf(p);
        return league == null ? Err(409, "/not-qualified", "Not Qualified", "the profile is in no league") : J(league);
    }
});
S.MapGet("/leagues/{app}/profiles/{pid}/scores", (string pid, HttpContext c) =>
{
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var p)) return NotFound("profile");
        var league = LeagueOf(p);
        if (league == null) return Err(409, "/not-qualified", "Not Qualified", "the profile is in no league");
        var group = Ranked(Str(Season()["id"]), x => Str(LeagueOf(st.Profiles.GetValueOrDefault(Str(x["profile_id"])))?["name"]) == Str(league["name"]));
        JoinProfiles(group, c.Request.Query["join_with_profile_data"]);
        return Many(group);
    }
});
S.MapPost("/leagues/{app}/profiles/{pid}/scores", async (string app, string pid, HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var p)) return NotFound("profile");
        if (LeagueOf(p) == null) return Err(409, "/not-qualified", "Not Qualified", "the profile is in no league");
        var lb = Str(Season()["id"]);
        var score = st.SetScore(app, lb, pid);
        score["value"] = Num(score["value"]) + Num(b["value"]);
        return Created(Ranked(lb).First(x => Str(x["profile_id"]) == pid));
    }
});

// ---- leaderboards: data/leaderboards/<name>.json ({id, name, type}) or made on first ask
S.MapGet("/leaderboards/{app}/{name}", (string name, HttpContext c) =>
{
    lock (st)
    {
        if (!st.Leaderboards.TryGetValue(name, out var lb))
            st.Leaderboards[name] = lb = new JsonObject { ["id"] = name, ["name"] = name, ["type"] = c.Request.Query["type"].ToString() is { Length: > 0 } t ? t : "Default" };
        return J(lb);
    }
});

// ---- clans: data/clans/<id>.json ({id, name, properties, members: [profile ids]}), in memory afterwards
S.MapGet("/clans/{app}", (HttpContext c) =>
{
    var member = c.Request.Query["member_id"].ToString();
    lock (st) return Many(st.Clans.Where(x => member.Length == 0 || (x["members"] as JsonArray)?.Any(m => Str(m) == member) == true));
});
S.MapGet("/clans/{app}/{clanId}", (string clanId) => { lock (st) { var x = st.Clans.FirstOrDefault(x => Str(x["id"]) == clanId); return x != null ? One(x) : NotFound("clan"); } });
S.MapDelete("/clans/{clanId}/members/{pid}", (string clanId, string pid) =>
{
    lock (st)
    {
        var members = st.Clans.FirstOrDefault(x => Str(x["id"]) == clanId)?["members"] as JsonArray;
        var m = members?.FirstOrDefault(x => Str(x) == pid);
        if (m == null) return NotFound("clan member");
        members.Remove(m);
        return Results.Ok();
    }
});

// ---- relations
S.MapPost("/relations", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    var s = Sess(c);
    lock (st)
    {
        var head = new JsonObject
        {
            ["id"] = NewId(), ["relation_id"] = NewId(), ["relation_type"] = Str(b["relation_type"] ?? b["type"]),
            ["account_id"] = Str(s["account_id"]), ["application_id"] = Str(b["application_id"]) ?? Str(s["application_id"]),
            ["ord"] = -1, ["properties"] = new JsonObject(), ["creation_time"] = Now(),
        };
        var rid = Str(head["relation_id"]);
        st.Relations[rid] = (head, new List<JsonObject>());
        var elements = b["elements"] as JsonArray ?? (b["element_id"] != null || b["properties"] != null ? new JsonArray(b.DeepClone()) : new JsonArray());
        foreach (var e in elements.OfType<JsonObject>()) st.AddElement(rid, Str(e["element_id"]), e["properties"] as JsonObject);
        return Created(st.Relations[rid].Elements.FirstOrDefault() ?? head);
    }
});
S.MapGet("/relations/{rid}", (string rid, HttpContext c) =>
{
    lock (st)
    {
        if (!st.Relations.TryGetValue(rid, out var rel)) return NotFound("relation");
        return Many(Page(rel.Elements.Where(e => Matches(e, c.Request.Query)), c.Request.Query));
    }
});
S.MapPut("/relations", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    var q = c.Request.Query;
    lock (st)
    {
        var rid = Str(b["relation_id"]) ?? "";
        if (!st.Relations.TryGetValue(rid, out var rel)) return NotFound("relation");
        var e = rel.Elements.FirstOrDefault(x => Matches(x, q));
        if (e == null && q.ContainsKey("element_id")) e = st.AddElement(rid, q["element_id"], null);
        if (e == null) return NotFound("relation element");
        if (b["properties"] is JsonObject changed) Merge((JsonObject)e["properties"], changed);
        if (b["element_id"] != null) e["element_id"] = b["element_id"].DeepClone();
        return Results.Ok();
    }
});
S.MapDelete("/relations/{rid}", (string rid, HttpContext c) =>
{
    var q = c.Request.Query;
    lock (st)
    {
        if (!st.Relations.TryGetValue(rid, out var rel)) return NotFound("relation");
        if (q.Count == 0) { st.Relations.Remove(rid); return Results.Ok(); }
        if (rel.Elements.RemoveAll(e => Matches(e, q)) == 0) return NotFound("relation element");
        for (int i = 0; i < rel.Elements.Count; i++) rel.Elements[i]["ord"] = i;
        return Results.Ok();
    }
});

// ---- scores
S.MapPost("/scores", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    string lb = Str(b["leaderboard_id"]), pid = Str(b["profile_id"]);
    if (string.IsNullOrEmpty(lb) || string.IsNullOrEmpty(pid) || b["value"] == null) return Err(400, "/invalid-parameters", "Invalid parameters", "leaderboard_id, profile_id and value are required");
    lock (st)
    {
        if (!st.Profiles.ContainsKey(pid)) return NotFound("profile");
        st.SetScore(Str(b["application_id"]), lb, pid)["value"] = b["value"].DeepClone();
        return Created(Ranked(lb).First(x => Str(x["profile_id"]) == pid));
    }
});
S.MapGet("/scores/{app}/{lb}/count", (string lb) => { lock (st) return CountText(st.Scores.Values.Where(x => Str(x["leaderboard_id"]) == lb)); });
S.MapGet("/scores/{app}/{lb}/{pid}", (string lb, string pid) =>
{
    lock (st)
    {
        var score = Ranked(lb).FirstOrDefault(x => Str(x["profile_id"]) == pid);
        return score == null ? NotFound("score") : One(score);
    }
});
S.MapDelete("/scores/{app}/{lb}/{pid}", (string lb, string pid) => { lock (st) return st.Scores.Remove((lb, pid)) ? Results.Ok() : NotFound("score"); });
S.MapGet("/scores/{app}/{lb}", (string lb, HttpContext c) =>
{
    var q = c.Request.Query;
    lock (st)
    {
        IEnumerable<JsonObject> list = Ranked(lb);
        if (q.ContainsKey("relation_id"))
        {
            if (!st.Relations.TryGetValue(q["relation_id"], out var rel)) return NotFound("relation");
            var members = rel.Elements.Select(e => Str(e["element_id"])).ToHashSet();
            list = list.Where(x => members.Contains(Str(x["profile_id"])));
        }
        if (q.ContainsKey("profile_id"))
        {
            var ids = q["profile_id"].ToString().Split(',').ToHashSet();
            list = list.Where(x => ids.Contains(Str(x["profile_id"])));
        }
        int offset = int.TryParse(q["offset"], out var o) ? o : 0, limit = int.TryParse(q["limit"], out var l) ? l : 100;
        list = list.Skip(offset).Take(limit).ToList();
        JoinProfiles(list, q["join_with_profile_data"]);
        return Many(list);
    }
});

// ---- transactions
S.MapGet("/transactions/{app}", (HttpContext c) =>
{
    lock (st) return Many(Page(Enumerable.Reverse(st.Transactions).Where(t => Matches(t, c.Request.Query)), c.Request.Query));
});

// ---- inventories (ItemsCollection = {"<item label>": quantity})
S.MapGet("/inventories/{app}/{pid}", (string app, string pid) =>
{
    lock (st)
    {
        if (!st.Profiles.ContainsKey(pid)) return NotFound("profile");
        return J(new JsonObject { ["id"] = pid, ["profile_id"] = pid, ["application_id"] = app, ["items"] = st.ItemsOf(pid) });
    }
});
S.MapPost("/inventories/{app}/{pid}/{op}", async (string app, string pid, string op, HttpContext c) =>
{
    var b = await Body(c.Request);
    var idempotency = c.Request.Headers.FirstOrDefault(h => h.Key.Contains("idempotency", StringComparison.OrdinalIgnoreCase)).Value.ToString();
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var profile)) return NotFound("profile");
        if (idempotency.Length > 0 && !st.IdempotencyIds.Add(idempotency)) return Err(412, "/precondition-failed", "Precondition Failed", "operation already done");
        var items = b["items"] as JsonObject ?? new JsonObject();
        switch (op)
        {
            case "add":
                st.AddItems(pid, items);
                foreach (var kv in items) st.AddTransaction("Credit", profile, app, new JsonObject { ["item_label"] = kv.Key, ["quantity"] = kv.Value.DeepClone() });
                return Results.Ok();
            case "remove":
                if (!st.RemoveItems(pid, items)) return Err(409, "/invalid-operation", "Not enough items", "the inventory holds less than asked");
                st.AddTransaction("Debit", profile, app, new JsonObject { ["items"] = items.DeepClone() });
                return Results.Ok();
            case "claim":
                var id = Str(b["message_id"]) ?? "";
                if (!st.Messages.TryGetValue(id, out var message)) return NotFound("message");
                var reward = ((message["properties"] as JsonObject)?["attachments"] ?? (message["properties"] as JsonObject)?["reward"]) as JsonObject ?? new JsonObject();
                st.AddItems(pid, reward);
                st.Messages.Remove(id);
                foreach (var kv in reward) st.AddTransaction("Credit", profile, app, new JsonObject { ["item_label"] = kv.Key, ["quantity"] = kv.Value.DeepClone() });
                return Results.Ok();
        }
        return NotFound("route");
    }
});

// ---- item upgrades (training): the item's content.upgrade_prices[0] gives price, duration and speed-up price
S.MapPost("/item_upgrades", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    string pid = Str(b["profile_id"]) ?? "", label = Str(b["item_label"]) ?? "";
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var profile)) return NotFound("profile");
        var item = st.FindResource(label, null);
        var upgrade = ((item?["content"] as JsonObject)?["upgrade_prices"] as JsonArray)?.FirstOrDefault() as JsonObject;
        if (upgrade == null) return NotFound("upgradable item " + label);
        var price = upgrade["price"] as JsonObject ?? new JsonObject();
        if (!st.RemoveItems(pid, price)) return Err(409, "/invalid-operation", "Not enough items", "the inventory holds less than the upgrade price");
        var duration = Num(upgrade["duration"] ?? upgrade["duration_seconds"]);
        var start = DateTime.UtcNow;
        var u = new JsonObject
        {
            ["id"] = NewId(), ["application_id"] = Str(b["application_id"]), ["profile_id"] = pid, ["item_label"] = label,
            ["start_date"] = Iso(start), ["end_date"] = Iso(start.AddSeconds(duration)),
            ["upgrade_price"] = new JsonObject { ["price"] = price.DeepClone(), ["base_speedup_price"] = upgrade["base_speedup_price"]?.DeepClone() ?? new JsonObject(), ["duration"] = duration },
        };
        st.Upgrades.Add(u);
        return Created(u);
    }
});
S.MapGet("/item_upgrades/{app}", (HttpContext c) => { lock (st) return Many(Page(st.Upgrades.Where(u => Matches(u, c.Request.Query)), c.Request.Query)); });
S.MapPost("/item_upgrades/{app}/{id}/finish", async (string app, string id, HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        var u = st.Upgrades.FirstOrDefault(x => Str(x["id"]) == id);
        if (u == null || !st.Profiles.TryGetValue(Str(u["profile_id"]), out var profile)) return NotFound("item upgrade");
        var fee = b["speedup_fee"] as JsonObject;
        var due = DateTime.Parse(Str(u["end_date"]), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) <= DateTime.UtcNow;
        if (!due && fee == null) return Err(409, "/invalid-operation", "Invalid Operation", "the upgrade is not finished yet");
        if (!due && !st.RemoveItems(Str(u["profile_id"]), fee)) return Err(409, "/invalid-operation", "Not enough items", "the inventory holds less than the speed-up fee");
        st.Upgrades.Remove(u);
        st.AddItems(Str(u["profile_id"]), new JsonObject { [Str(u["item_label"])] = 1 });
        var details = new JsonObject { ["item_label"] = Str(u["item_label"]) };
        if (!due) details["speedup_fee"] = fee.DeepClone();
        return Created(st.AddTransaction("ItemUpgrade", profile, app, details));
    }
});

// ---- exchanges: buying an Item or an ItemPackage with inventory items
S.MapPost("/exchanges/{app}/{pid}/buy", async (string app, string pid, HttpContext c) =>
{
    var b = await Body(c.Request);
    var label = Str(b["purchasable_label"]) ?? "";
    var quantity = Math.Max(1, Int(b["quantity"], 1));
    lock (st)
    {
        if (!st.Profiles.TryGetValue(pid, out var profile)) return NotFound("profile");
        var purchasable = st.FindResource(label, null);
        if (purchasable == null) return NotFound("purchasable " + label);
        var price = new JsonObject();
        foreach (var kv in b["requested_price"] as JsonObject ?? new JsonObject()) price[kv.Key] = Num(kv.Value) * quantity;
        var gained = new JsonObject();
        if (Str(b["resource_type"] ?? purchasable["resource_type"]) == "ItemPackage")
            foreach (var v in ((purchasable["content"] as JsonObject)?["items"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                gained[Str(v["item_label"])] = Num(gained[Str(v["item_label"])]) + Num(v["quantity"]) * quantity;
        else gained[label] = quantity;
        if (!st.RemoveItems(pid, price)) return Err(409, "/invalid-operation", "Not enough items", "the inventory holds less than the price");
        st.AddItems(pid, gained);
        var details = new JsonObject
        {
            ["purchasable_label"] = label, ["resource_type"] = Str(b["resource_type"] ?? purchasable["resource_type"]),
            ["requested_price"] = b["requested_price"]?.DeepClone(), ["quantity"] = quantity,
        };
        return Created(st.AddTransaction("Buy", profile, app, details));
    }
});

// ---- in-app purchases: a transaction is started for an IAPPackage, then verified with the store's proof or cancelled.
// No store's key can be had here: a Google proof is taken as paid when its signature is the SHA-256 digest of its purchase
// data (as the store stand-in signs it), the data names the transaction's product, and its order paid no other transaction.
S.MapPost("/iap/{app}/transactions", async (string app, HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        if (!st.Profiles.TryGetValue(Str(b["profile_id"]) ?? "", out var profile)) return NotFound("profile");
        var package = st.FindResource(Str(b["package_label"]) ?? "", null);
        if (package == null) return NotFound("IAP package");
        var storeId = Str((package["content"] as JsonObject)?["store_id"]);
        var t = st.AddTransaction("IAP", profile, app, new JsonObject { ["package_id"] = Str(package["label"]), ["package_store_id"] = storeId, ["store_id"] = storeId });
        t["status"] = "started";
        return Created(t);
    }
});
S.MapPost("/iap/{app}/transactions/{id}/{store}", async (string id, string store, HttpContext c) =>
{
    var b = await Body(c.Request);
    lock (st)
    {
        var t = st.Transactions.FirstOrDefault(x => Str(x["id"]) == id && Str(x["type"]) == "IAP");
        if (t == null) return NotFound("IAP transaction");
        if (Str(t["status"]) != "started") return Err(409, "/invalid-operation", "Invalid Operation", "the transaction is " + Str(t["status"]));
        var storeId = Str(t["properties"]["store_id"]);
        var data = Str(b["purchase_data"]) ?? "";
        var purchase = ParseOrNull(data) as JsonObject;
        var order = Str(purchase?["orderId"]);
        var proven = store switch
        {
            "google" => Str(b["signature"]) == Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(data)))
                && Str(purchase?["productId"]) == storeId && order != null && !st.Transactions.Any(x => Str(x["order_id"]) == order),
            "apple" => !string.IsNullOrEmpty(Str(b["receipt"])),
            _ => false,
        };
        if (!proven) return Err(400, "/invalid-parameters", "Invalid parameters", "the purchase proof does not match the transaction");
        var package = st.FindResource(Str(t["properties"]["package_id"]), null);
        var gained = new JsonObject();
        foreach (var v in ((package?["content"] as JsonObject)?["added_value"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            gained[Str(v["item_label"])] = Num(gained[Str(v["item_label"])]) + Num(v["quantity"]);
        st.AddItems(Str(t["profile_id"]), gained);
        t["status"] = "completed";
        t["order_id"] = order;
        return Created(t);
    }
});
S.MapDelete("/iap/{app}/transactions/{id}", (string id) =>
{
    lock (st)
    {
        var t = st.Transactions.FirstOrDefault(x => Str(x["id"]) == id && Str(x["type"]) == "IAP");
        if (t == null) return NotFound("IAP transaction");
        if (Str(t["status"]) != "started") return Err(409, "/invalid-operation", "Invalid Operation", "the transaction is " + Str(t["status"]));
        t["status"] = "cancelled";
        return Results.Ok();
    }
});

// ---- messages
S.MapPost("/messages", async (HttpContext c) =>
{
    var b = await Body(c.Request);
    var s = Sess(c);
    lock (st)
    {
        var sender = Str(b["sender"]) ?? Str(st.Profiles.Values.FirstOrDefault(p => Str(p["account_id"]) == Str(s["account_id"]))?["id"]) ?? Str(s["account_id"]);
        var m = new JsonObject
        {
            ["id"] = NewId(), ["application_id"] = Str(b["application_id"]) ?? Str(s["application_id"]), ["sender"] = sender,
            ["destination"] = Str(b["destination"]), ["body"] = Str(b["body"]), ["status"] = "unread", ["created"] = st.Stamp(),
            ["expires"] = Str(b["expires"]), ["delivery_mode"] = Str(b["delivery_mode"]), ["schedule_id"] = Str(b["schedule_id"]),
            ["properties"] = b["properties"]?.DeepClone() ?? new JsonObject(),
        };
        foreach (var unset in m.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList()) m.Remove(unset); // no expiry: no "expires" key
        st.Messages[Str(m["id"])] = m;
        return Created(m);
    }
});
S.MapGet("/messages/{app}", (HttpContext c) =>
{
    var now = DateTime.UtcNow;
    lock (st) return Many(Page(st.Messages.Values.Where(m => Matches(m, c.Request.Query)
        && (m["expires"] == null || DateTime.Parse(Str(m["expires"]), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) > now)), c.Request.Query));
});
S.MapDelete("/messages/{id}", (string id) => { lock (st) return st.Messages.Remove(id) ? Results.Ok() : NotFound("message"); });

app.Lifetime.ApplicationStarted.Register(() =>
{
    Console.WriteLine("BelviniaServer ready on " + string.Join(", ", app.Urls) + (dataDir == null ? " (no data folder)" : " with data " + dataDir));
    Console.Out.Flush();
});
app.Run();

// ---------------------------------------------------------------- helpers

JsonObject RewardFor(JsonObject config, int day)
{
    var rewards = ((config?["content"] as JsonObject)?["exact_rewards"] as JsonObject)?["rewards"] as JsonArray;
    var entries = rewards?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();
    var entry = entries.FirstOrDefault(e => Int(e["day"], 0) == day) ?? entries.LastOrDefault(e => Int(e["day"], 0) < day);
    return entry?["items"]?.DeepClone() as JsonObject ?? new JsonObject();
}

// join_with_profile_data: "true" for the whole profile, or the profile fields and properties wanted, comma separated
void JoinProfiles(IEnumerable<JsonObject> scores, string fields)
{
    if (string.IsNullOrEmpty(fields) || fields == "false") return;
    var wanted = fields == "true" ? null : fields.Split(',').Append("id").ToHashSet();
    foreach (var x in scores)
    {
        if (!st.Profiles.TryGetValue(Str(x["profile_id"]) ?? "", out var p)) continue;
        var copy = new JsonObject();
        foreach (var kv in p) if (wanted == null || wanted.Contains(kv.Key)) copy[kv.Key] = kv.Value?.DeepClone();
        if (wanted != null && p["properties"] is JsonObject properties)
            copy["properties"] = new JsonObject(properties.Where(kv => wanted.Contains(kv.Key)).Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone())));
        x["profile"] = copy;
    }
}

JsonObject Season()
{
    var now = DateTime.UtcNow.Date;
    var start = now.AddDays(-(((int)now.DayOfWeek + 6) % 7));
    return new JsonObject { ["id"] = "league_season_" + start.ToString("yyyyMMdd", CultureInfo.InvariantCulture), ["name"] = "League season", ["expires"] = Iso(start.AddDays(7)) };
}

JsonObject LeagueOf(JsonObject profile)
{
    var config = st.Resources.FirstOrDefault(x => Str(x["resource_type"]) == "LeaguesConfiguration")?["content"] as JsonObject;
    var ratingName = Str(config?["rating_property_name"]);
    if (profile == null || ratingName == null) return null;
    var rating = Num((profile["properties"] as JsonObject)?[ratingName]);
    return (config["leagues"] as JsonArray)?.OfType<JsonObject>()
        .FirstOrDefault(l => Num(l["min_rating"]) <= rating && (l["max_rating"] == null || rating <= Num(l["max_rating"])))?.DeepClone() as JsonObject;
}

// a leaderboard named <name>_<Y-M-D>_to_<Y-M-D>, as the game names an ended event's, holds the scores <name> was given
// within those days
List<JsonObject> Ranked(string lb, Func<JsonObject, bool> within = null)
{
    var past = System.Text.RegularExpressions.Regex.Match(lb, @"^(.+)_(\d+-\d+-\d+)_to_(\d+-\d+-\d+)$");
    DateTime Day(JsonNode t) => DateTime.Parse(Str(t), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).Date;
    bool Held(JsonObject x) => Str(x["leaderboard_id"]) == lb || past.Success && Str(x["leaderboard_id"]) == past.Groups[1].Value
        && Day(x["update_time"]) >= Day(past.Groups[2].Value) && Day(x["update_time"]) <= Day(past.Groups[3].Value);
    var list = st.Scores.Values.Where(x => Held(x) && (within == null || within(x)))
        .OrderByDescending(x => Num(x["value"])).ThenBy(x => Str(x["update_time"]), StringComparer.Ordinal).ToList();
    for (int i = 0; i < list.Count; i++) list[i]["rank"] = i + 1;
    return list.Select(x => (JsonObject)x.DeepClone()).ToList();
}

JsonObject Render(JsonObject r, string app, HttpContext c)
{
    var copy = (JsonObject)r.DeepClone();
    copy["application_id"] ??= app;
    if (copy["file"] != null) copy["path"] = Base(c) + "/files/" + string.Join("/", Str(copy["file"]).Split('/').Select(Uri.EscapeDataString));
    return copy;
}

static DateTime PeriodStart(string kind, DateTime t) =>
    kind.StartsWith("daily") ? t.Date : new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0, DateTimeKind.Utc);

static string FindData()
{
    for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
        if (Directory.Exists(Path.Combine(d.FullName, "data"))) return Path.Combine(d.FullName, "data");
    return null;
}

static string NewId() => Guid.NewGuid().ToString("N");
static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
static string Now() => Iso(DateTime.UtcNow);
static string Str(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue<string>(out var s) ? s : n.ToJsonString();
static int Int(JsonNode n, int fallback) => n == null ? fallback : (int)Num(n);
static double Num(JsonNode n) => double.TryParse(Str(n), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
static JsonNode ParseOrNull(string s) { try { return string.IsNullOrWhiteSpace(s) ? null : JsonNode.Parse(s); } catch (JsonException) { return null; } }

static void Merge(JsonObject into, JsonObject from)
{
    if (from != null) foreach (var kv in from) into[kv.Key] = kv.Value?.DeepClone();
}

static async Task<JsonObject> Body(HttpRequest r)
{
    using var reader = new StreamReader(r.Body);
    var text = await reader.ReadToEndAsync();
    if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
    return JsonNode.Parse(text) as JsonObject ?? throw new FormatException("a JSON object was expected");
}

static IResult J(JsonNode n, int status = 200) => Results.Text(n?.ToJsonString() ?? "null", "application/json", Encoding.UTF8, status);
static IResult One(JsonObject n) => J(new JsonArray(n.DeepClone()));
static IResult Many(IEnumerable<JsonObject> l) => J(new JsonArray(l.Select(x => (JsonNode)x.DeepClone()).ToArray()));
static IResult CountText(IEnumerable<JsonObject> l) => Results.Text(l.Count().ToString(CultureInfo.InvariantCulture), "text/plain");
static IResult Created(JsonObject n, bool withSecret = false)
{
    var copy = (JsonObject)n.DeepClone();
    if (!withSecret) copy.Remove("password");
    return J(copy, 201);
}
static IResult Err(int status, string type, string title, string detail = null) =>
    J(new JsonObject { ["type"] = type, ["title"] = title, ["status"] = status, ["detail"] = detail ?? title }, status);
static IResult NotFound(string what) => Err(404, "/undefined-object", "Undefined Object", what + " not found");
static string ErrorType(int status) => status switch
{
    400 => "/invalid-parameters", 403 => "/illegal-access", 404 => "/undefined-object", 409 => "/invalid-operation",
    412 => "/precondition-failed", 413 => "/entity-too-big", 503 => "/server-is-busy", _ => "/internal-error",
};

// criteria from the query string: field=value, properties.NAME=value, NAME__op=value (eq ne gt gte lt lte contains
// startswith in between), an optional ":cast" suffix (numbers compare as numbers anyway); limit, offset, version,
// join_with_profile_data, include_inventories and order_by are not filters
static bool Matches(JsonObject e, IQueryCollection q)
{
    foreach (var kv in q)
    {
        var key = kv.Key;
        if (key is "limit" or "offset" or "version" or "join_with_profile_data" or "include_inventories" or "order_by") continue;
        int cast = key.LastIndexOf(':');
        if (cast > 0) key = key[..cast];
        var op = "eq";
        int b = key.LastIndexOf("__", StringComparison.Ordinal);
        if (b > 0) { op = key[(b + 2)..].ToLowerInvariant(); key = key[..b]; }
        var node = key.StartsWith("properties.") ? (e["properties"] as JsonObject)?[key[11..]] : e[key];
        if (node == null && key == "type") node = e["resource_type"];
        if (!Test(Str(node), op, kv.Value.ToString())) return false;
    }
    return true;
}

static bool Test(string a, string op, string v)
{
    if (a == null) return op == "ne";
    static int Cmp(string x, string y) =>
        double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var dx) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out var dy)
            ? dx.CompareTo(dy) : string.CompareOrdinal(x, y);
    var parts = v.Split(',');
    return op switch
    {
        "eq" => Cmp(a, v) == 0, "ne" => Cmp(a, v) != 0, "gt" => Cmp(a, v) > 0, "gte" => Cmp(a, v) >= 0,
        "lt" => Cmp(a, v) < 0, "lte" => Cmp(a, v) <= 0, "contains" => a.Contains(v), "startswith" => a.StartsWith(v),
        "in" => parts.Any(x => Cmp(a, x) == 0),
        "between" => parts.Length == 2 && Cmp(a, parts[0]) >= 0 && Cmp(a, parts[1]) <= 0,
        _ => false,
    };
}

static IEnumerable<JsonObject> Page(IEnumerable<JsonObject> list, IQueryCollection q)
{
    var order = q["order_by"].ToString();
    if (order.Length > 0)
    {
        var field = order.TrimStart('-');
        list = order.StartsWith("-") ? list.OrderByDescending(x => Str(x[field]), StringComparer.Ordinal) : list.OrderBy(x => Str(x[field]), StringComparer.Ordinal);
    }
    if (int.TryParse(q["offset"], out var offset)) list = list.Skip(offset);
    if (int.TryParse(q["limit"], out var limit)) list = list.Take(limit);
    return list.ToList();
}

class Fault { public string Path, Method; public int Status, Count, Polls; }
class AsyncOp { public int Status, Polls; public string Body; }

// the run's memory: every access holds lock(this)
class Store
{
    public readonly Dictionary<string, JsonObject> Accounts = new(), Sessions = new(), Profiles = new(), Messages = new();
    public readonly List<JsonObject> OAuths = new(), Resources = new(), Transactions = new(), Clans = new(), Upgrades = new();
    public readonly Dictionary<string, JsonObject> Leaderboards = new();
    public readonly Dictionary<string, (JsonObject Head, List<JsonObject> Elements)> Relations = new();
    public readonly Dictionary<(string Leaderboard, string Profile), JsonObject> Scores = new();
    public readonly Dictionary<string, Dictionary<string, long>> Inventories = new();
    public readonly Dictionary<string, (int Count, DateTime Last)> Periodic = new();
    public readonly Dictionary<string, byte[]> Files = new();
    public readonly HashSet<string> IdempotencyIds = new();
    public readonly List<Fault> Faults = new();
    public readonly Dictionary<string, AsyncOp> Async = new();
    public readonly Queue<string> Log = new();
    public string FilesDir;
    DateTime lastStamp;

    // a message's or transaction's creation time, to the millisecond and strictly after the one made before it, so two
    // made in the same millisecond still sort newest first
    public string Stamp()
    {
        var now = DateTime.UtcNow;
        now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        lastStamp = now > lastStamp ? now : lastStamp.AddMilliseconds(1);
        return lastStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
    }

    public void Load(string dataDir)
    {
        if (dataDir == null) return;
        FilesDir = Path.GetFullPath(Path.Combine(dataDir, "files")) + Path.DirectorySeparatorChar;
        foreach (var (folder, add) in new (string, Action<JsonObject>)[] { ("clans", Clans.Add), ("leaderboards", l => Leaderboards[l["name"].ToString()] = l) })
            if (Directory.Exists(Path.Combine(dataDir, folder)))
                foreach (var file in Directory.GetFiles(Path.Combine(dataDir, folder), "*.json").OrderBy(f => f, StringComparer.Ordinal))
                {
                    var o = (JsonObject)JsonNode.Parse(File.ReadAllText(file));
                    o["id"] ??= Path.GetFileNameWithoutExtension(file);
                    o["name"] ??= o["id"].ToString();
                    add(o);
                }
        var dir = Path.Combine(dataDir, "resources");
        if (!Directory.Exists(dir)) return;
        foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            var r = JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? throw new FormatException(file + ": a JSON object was expected");
            r["label"] ??= Path.GetFileNameWithoutExtension(file);
            if (r["id"] == null)
            {
                var id = r["label"].GetValue<string>();
                r["id"] = Resources.Any(x => x["id"]?.ToString() == id) ? id + "_" + r["version"] : id;
            }
            r["creation_time"] ??= "2026-01-01T00:00:00.000Z";
            Resources.Add(r);
        }
    }

    // The GAME_INITIALIZATION zip: a UTF-8 JSON list a resource type the start needs, each label's latest version with
    // its label as id.
    public byte[] InitializationZip()
    {
        var sections = new Dictionary<string, string>
        {
            ["Item"] = "items", ["Setting"] = "settings", ["IAPPackage"] = "iap_packages", ["Currency"] = "currencies",
            ["ItemPackage"] = "item_packages", ["LeaguesConfiguration"] = "leagues_config",
        };
        using var stream = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create))
            foreach (var (type, section) in sections)
            {
                var list = new JsonArray();
                foreach (var label in Resources.Where(r => r["resource_type"]?.ToString() == type).Select(r => r["label"].ToString()).Distinct())
                {
                    var r = (JsonObject)FindResource(label, null).DeepClone();
                    r["id"] = label;
                    list.Add(r);
                }
                using var writer = new StreamWriter(zip.CreateEntry(section + ".json").Open(), new UTF8Encoding(false));
                writer.Write(list.ToJsonString());
            }
        return stream.ToArray();
    }

    public JsonObject FindResource(string key, uint? version)
    {
        var byLabel = Resources.Where(r => r["label"]?.ToString() == key).ToList();
        if (byLabel.Count == 0) return Resources.FirstOrDefault(r => r["id"]?.ToString() == key);
        return byLabel.Where(r => version == null || r["version"] == null || V(r["version"]) <= version)
            .OrderByDescending(r => V(r["version"])).FirstOrDefault();
    }

    static double V(JsonNode n) => n == null ? -1 : double.Parse(n.ToString(), CultureInfo.InvariantCulture);

    public JsonObject NewAccount(string email, string password, string app)
    {
        var a = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"), ["email"] = email, ["password"] = password,
            ["application_id"] = app, ["creation_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
        };
        Accounts[a["id"].GetValue<string>()] = a;
        return a;
    }

    public JsonObject SetScore(string app, string lb, string pid)
    {
        if (!Scores.TryGetValue((lb, pid), out var score))
            Scores[(lb, pid)] = score = new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString("N"), ["application_id"] = app, ["leaderboard_id"] = lb, ["profile_id"] = pid, ["value"] = 0,
                ["creation_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
            };
        score["update_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        return score;
    }

    public JsonObject AddElement(string rid, string elementId, JsonObject properties)
    {
        var (head, elements) = Relations[rid];
        var e = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"), ["relation_id"] = rid, ["relation_type"] = head["relation_type"]?.DeepClone(),
            ["element_id"] = elementId, ["ord"] = elements.Count, ["account_id"] = head["account_id"]?.DeepClone(),
            ["application_id"] = head["application_id"]?.DeepClone(), ["properties"] = properties?.DeepClone() ?? new JsonObject(),
            ["creation_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
        };
        elements.Add(e);
        return e;
    }

    public JsonObject ItemsOf(string pid)
    {
        var o = new JsonObject();
        if (Inventories.TryGetValue(pid, out var inv)) foreach (var kv in inv) o[kv.Key] = kv.Value;
        return o;
    }

    public void AddItems(string pid, JsonObject items)
    {
        if (!Inventories.TryGetValue(pid, out var inv)) Inventories[pid] = inv = new Dictionary<string, long>();
        foreach (var kv in items) inv[kv.Key] = inv.GetValueOrDefault(kv.Key) + (long)V(kv.Value);
    }

    public bool RemoveItems(string pid, JsonObject items)
    {
        var inv = Inventories.GetValueOrDefault(pid) ?? new Dictionary<string, long>();
        if (items.Any(kv => inv.GetValueOrDefault(kv.Key) < (long)V(kv.Value))) return false;
        foreach (var kv in items)
        {
            inv[kv.Key] -= (long)V(kv.Value);
            if (inv[kv.Key] == 0 && FindResource(kv.Key, null)?["content"]?["zero_quantity_allowed_in_inventory"]?.GetValue<bool>() != true) inv.Remove(kv.Key);
        }
        return true;
    }

    public JsonObject AddTransaction(string type, JsonObject profile, string app, JsonObject properties)
    {
        var t = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"), ["type"] = type, ["status"] = "completed",
            ["profile_id"] = profile["id"]?.DeepClone(), ["account_id"] = profile["account_id"]?.DeepClone(), ["application_id"] = app,
            ["created"] = Stamp(), ["properties"] = properties,
        };
        Transactions.Add(t);
        return t;
    }

    public Fault TakeFault(string method, string path)
    {
        lock (this)
        {
            var f = Faults.FirstOrDefault(x => path.StartsWith(x.Path) && (x.Method == null || string.Equals(x.Method, method, StringComparison.OrdinalIgnoreCase)));
            if (f != null && --f.Count <= 0) Faults.Remove(f);
            return f;
        }
    }

    public string AddAsync(AsyncOp op)
    {
        var id = Guid.NewGuid().ToString("N");
        lock (this) Async[id] = op;
        return id;
    }

    public AsyncOp GetAsync(string id) { lock (this) return Async.GetValueOrDefault(id); }

    public void LogRequest(string line)
    {
        lock (this) { Log.Enqueue(line); while (Log.Count > 200) Log.Dequeue(); }
    }
}
