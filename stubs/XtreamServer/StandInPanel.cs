// Stand-in for the IPTV panel (the Xtream player API and its stream paths) and for the brand's
// subscription code resolver, so the library can run and be tested on this machine. It serves both
// on 127.0.0.1 and computes every answer from catalogue.json and the request. Every subscription is
// reported as not paid (status Expired, an expiry in the past) until the owning process calls
// Activate; no file, argument or environment variable can do that.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace XtreamStandIn;

public sealed class StandInPanel : IDisposable
{
    private readonly JsonObject _catalogue;
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, JsonObject> _paid = new();

    public int Port { get; }
    public string Address => $"http://127.0.0.1:{Port}";

    /// <summary>Pause after each 16 KiB of a file, to play a slow link.</summary>
    public int ChunkDelayMilliseconds { get; set; }

    /// <summary>The Range header of every file request that sent one, in order.</summary>
    public ConcurrentQueue<string> RangeRequests { get; } = new();

    public StandInPanel(int port, string? cataloguePath = null)
    {
        Port = port;
        var path = cataloguePath ?? Path.Combine(AppContext.BaseDirectory, "catalogue.json");
        _catalogue = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        _listener.Prefixes.Add($"{Address}/");
    }

    /// <summary>Starts on a loopback port that was free a moment ago.</summary>
    public static StandInPanel StartOnFreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var panel = new StandInPanel(port);
        panel.Start();
        return panel;
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    /// <summary>
    /// Marks the account's subscription paid: the login reports the given status, message and
    /// expiry (null for none), and the catalogue and streams are served.
    /// </summary>
    public void Activate(string username, DateTime? expiresAt, string status = "Active", string message = "") =>
        _paid[username] = new JsonObject
        {
            ["status"] = status,
            ["message"] = message,
            ["exp_date"] = expiresAt is { } at ? new DateTimeOffset(at).ToUnixTimeSeconds().ToString() : null,
        };

    public void Dispose() => _listener.Close();

    private async Task AcceptLoopAsync()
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

            _ = Task.Run(() => HandleAsync(context));
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath;
            if (path == "/resolve")
                Resolve(request.QueryString["code"], response);
            else if (path == "/player_api.php")
                PlayerApi(request.QueryString, response);
            else
                await StreamAsync(path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(), request.Headers["Range"], response);
        }
        catch (Exception)
        {
            // The client went away mid-transfer (a paused or cancelled download).
        }
        finally
        {
            try { response.Close(); } catch (Exception) { }
        }
    }

    private void Resolve(string? code, HttpListenerResponse response)
    {
        // Every known code resolves to this same loopback address and port with https off and ts
        // format, whatever the code; there is no separate panel per code.
        if (_catalogue["codes"]!.AsArray().Any(c => (string?)c == code))
            Json(response, 200, new JsonObject { ["host"] = "127.0.0.1", ["port"] = Port, ["https"] = false, ["stream_format"] = "ts" });
        else
            Json(response, 404, new JsonObject { ["message"] = "This subscription code is not known." });
    }

    private void PlayerApi(System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
    {
        var username = query["username"] ?? "";
        var known = IsAccount(username, query["password"]);
        var action = query["action"];
        if (action is null)
        {
            Json(response, 200, known ? LoginReply(username, query["password"]!) : new JsonObject { ["user_info"] = new JsonObject { ["auth"] = 0 } });
            return;
        }

        if (!known || !_paid.ContainsKey(username))
        {
            Json(response, known ? 403 : 401, new JsonObject { ["message"] = known ? "Subscription not paid." : "Wrong username or password." });
            return;
        }

        var category = query["category_id"];
        JsonNode? reply = action switch
        {
            "get_live_categories" => Copy("live_categories"),
            "get_vod_categories" => Copy("vod_categories"),
            "get_series_categories" => Copy("series_categories"),
            "get_live_streams" => List("live_streams", category, "size"),
            "get_vod_streams" => List("movies", category, "size", "info"),
            "get_series" => List("series", category, "seasons", "cast"),
            "get_vod_info" => VodInfo(query["vod_id"]),
            "get_series_info" => SeriesInfo(query["series_id"]),
            _ => null,
        };
        if (reply is null)
            Json(response, 400, new JsonObject { ["message"] = $"Unknown action {action}." });
        else
            Json(response, 200, reply);
    }

    private bool IsAccount(string? username, string? password) =>
        _catalogue["accounts"]!.AsArray().Any(a => (string?)a!["username"] == username && (string?)a["password"] == password);

    private JsonObject LoginReply(string username, string password)
    {
        var paid = _paid.GetValueOrDefault(username);
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The trial flag, the connection counts and server_info are fixed values here, not taken
        // from the account. An unpaid account still gets auth 1, with status Expired and an expiry
        // one day (86400 seconds) in the past.
        return new JsonObject
        {
            ["user_info"] = new JsonObject
            {
                ["username"] = username,
                ["password"] = password,
                ["message"] = paid?["message"]?.DeepClone() ?? "",
                ["auth"] = 1,
                ["status"] = paid?["status"]?.DeepClone() ?? "Expired",
                ["exp_date"] = paid is null ? (now - 86400).ToString() : paid["exp_date"]?.DeepClone(),
                ["is_trial"] = "0",
                ["active_cons"] = "0",
                ["created_at"] = (now - 90 * 86400).ToString(),
                ["max_connections"] = "1",
            },
            ["server_info"] = new JsonObject
            {
                ["url"] = "127.0.0.1",
                ["port"] = Port.ToString(),
                ["https_port"] = "",
                ["server_protocol"] = "http",
            },
        };
    }

    private JsonArray Copy(string section) => _catalogue[section]!.DeepClone().AsArray();

    /// <summary>The section's entries in the given category (all without one), less the fields only this server keeps.</summary>
    private JsonArray List(string section, string? category, params string[] hidden)
    {
        var result = new JsonArray();
        foreach (var entry in _catalogue[section]!.AsArray().Select(e => e!.DeepClone().AsObject()))
        {
            if (!string.IsNullOrEmpty(category) && (string?)entry["category_id"] != category)
                continue;
            foreach (var name in hidden)
                entry.Remove(name);
            result.Add(entry);
        }

        return result;
    }

    private JsonObject? Find(string section, string idField, string? id) =>
        _catalogue[section]!.AsArray().Select(e => e!.AsObject()).FirstOrDefault(e => e[idField]!.ToString() == id);

    private JsonNode VodInfo(string? vodId)
    {
        var movie = Find("movies", "stream_id", vodId);
        if (movie is null)
            return new JsonArray();
        return new JsonObject
        {
            ["info"] = movie["info"]!.DeepClone(),
            ["movie_data"] = new JsonObject
            {
                ["stream_id"] = movie["stream_id"]!.DeepClone(),
                ["name"] = movie["name"]!.DeepClone(),
                ["container_extension"] = movie["container_extension"]!.DeepClone(),
            },
        };
    }

    private JsonNode SeriesInfo(string? seriesId)
    {
        var series = Find("series", "series_id", seriesId);
        if (series is null)
            return new JsonArray();
        var seasons = new JsonArray();
        var episodes = new JsonObject();
        foreach (var season in series["seasons"]!.AsArray().Select(s => s!.AsObject()))
        {
            var number = season["season_number"]!.ToString();
            seasons.Add(new JsonObject { ["season_number"] = int.Parse(number), ["name"] = season["name"]!.DeepClone(), ["cover"] = season["cover"]!.DeepClone() });
            var list = new JsonArray();
            foreach (var episode in season["episodes"]!.AsArray().Select(e => e!.DeepClone().AsObject()))
            {
                episode.Remove("size");
                episode["season"] = int.Parse(number);
                list.Add(episode);
            }

            episodes[number] = list;
        }

        return new JsonObject
        {
            ["seasons"] = seasons,
            ["info"] = new JsonObject
            {
                ["name"] = series["name"]!.DeepClone(),
                ["plot"] = series["plot"]!.DeepClone(),
                ["cast"] = series["cast"]!.DeepClone(),
                ["genre"] = series["genre"]!.DeepClone(),
                ["cover"] = series["cover"]!.DeepClone(),
                ["backdrop_path"] = series["backdrop_path"]!.DeepClone(),
            },
            ["episodes"] = episodes,
        };
    }

    /// <summary>
    /// live/U/P/ID.ext, movie/U/P/ID.ext and series/U/P/EPISODE.ext. Movies and episodes honour
    /// "Range: bytes=N-" with 206; a live feed cannot be sought, so it always starts over with 200.
    /// </summary>
    private async Task StreamAsync(string[] parts, string? range, HttpListenerResponse response)
    {
        if (parts.Length != 4 || !IsAccount(parts[1], parts[2]))
        {
            response.StatusCode = 401;
            return;
        }

        if (!_paid.ContainsKey(parts[1]))
        {
            response.StatusCode = 403;
            return;
        }

        var id = Path.GetFileNameWithoutExtension(parts[3]);
        var extension = Path.GetExtension(parts[3]).TrimStart('.');
        JsonObject? item = parts[0] switch
        {
            "live" when extension is "ts" or "m3u8" => Find("live_streams", "stream_id", id),
            "movie" => Find("movies", "stream_id", id),
            "series" => _catalogue["series"]!.AsArray()
                .SelectMany(s => s!["seasons"]!.AsArray())
                .SelectMany(s => s!["episodes"]!.AsArray())
                .Select(e => e!.AsObject())
                .FirstOrDefault(e => (string?)e["id"] == id),
            _ => null,
        };
        if (item is null || (parts[0] != "live" && (string?)item["container_extension"] != extension))
        {
            response.StatusCode = 404;
            return;
        }

        // A live channel also has a catalogue size here, so its feed ends after that many bytes,
        // unlike a real live channel, which keeps streaming.
        long size = (long)item["size"]!;
        long start = 0;
        if (range is not null)
            RangeRequests.Enqueue(range);
        if (parts[0] != "live" && range is not null && range.StartsWith("bytes=") && range.EndsWith('-')
            && long.TryParse(range[6..^1], out start))
        {
            if (start >= size)
            {
                response.StatusCode = 416;
                response.AddHeader("Content-Range", $"bytes */{size}");
                return;
            }

            response.StatusCode = 206;
            response.AddHeader("Content-Range", $"bytes {start}-{size - 1}/{size}");
        }
        else
        {
            start = 0;
        }

        response.ContentType = "application/octet-stream";
        response.ContentLength64 = size - start;
        // The bytes are computed from the file offset and the numeric id, not read from any media
        // file. The same offset of the same item therefore always gives the same byte, so a
        // resumed download can be compared with a whole one.
        var seed = int.Parse(id);
        var buffer = new byte[16 * 1024];
        for (var offset = start; offset < size;)
        {
            var count = (int)Math.Min(buffer.Length, size - offset);
            for (var i = 0; i < count; i++)
                buffer[i] = (byte)((offset + i) * 31 % 251 ^ seed);
            await response.OutputStream.WriteAsync(buffer.AsMemory(0, count));
            offset += count;
            if (ChunkDelayMilliseconds > 0)
                await Task.Delay(ChunkDelayMilliseconds);
        }
    }

    private static void Json(HttpListenerResponse response, int status, JsonNode body)
    {
        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        response.StatusCode = status;
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }
}
