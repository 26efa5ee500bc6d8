// Replacement for the game's web services (avatar store, sprite store, AI prediction servers, CORS proxy), which can't be had here: in memory, on loopback.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebStandIn;

/// <summary>
/// Serves HTTP on loopback. When given port 0, Start has the OS pick a free port; a background
/// thread then accepts requests until the listener closes and passes each one to the thread pool.
/// Answer reads the body and routes it, replying with JSON, or with a 500 carrying the exception
/// message. Route unwraps proxy URLs by recursing on the embedded address, sends prediction POSTs
/// to Predict, and keeps avatars and sprites in lists behind one lock with one shared id counter.
/// Predict returns solid-colour PNG data URLs coloured by a hash of the prompt, so equal prompts
/// give equal images.
/// </summary>
public class WebServer
{
    const string Store = "spritesheet-holder.sprites.example", Cors = "cors.sprites.example";
    class Item { public string Id, Owner, Data; public int InCollection, Width, Height; }
    static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver(),   // works even where a host turns reflection-based JSON off
    };
    static readonly (int, string, byte[]) NotFound = (404, "application/json", Encoding.UTF8.GetBytes("{}")), BadRequest = (400, NotFound.Item2, NotFound.Item3);

    readonly object gate = new object();
    readonly List<Item> avatars = new List<Item>(), sprites = new List<Item>();
    int lastId;
    HttpListener listener;

    public string Url { get; private set; }

    public WebServer Start(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = "http://127.0.0.1:" + port;
        var l = listener = new HttpListener();
        l.Prefixes.Add(Url + "/");
        l.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }) { IsBackground = true }.Start();
        return this;
    }

    public void Stop()
    {
        try { listener?.Close(); } catch (ObjectDisposedException) { }
        listener = null;
    }

    public static void Main(string[] args)
    {
        int port = 5080, i = Array.IndexOf(args, "--port");
        if (i >= 0 && i + 1 < args.Length) port = int.Parse(args[i + 1]);
        Console.WriteLine("Web services on " + new WebServer().Start(port).Url);
        Thread.Sleep(Timeout.Infinite);
    }

    void Answer(HttpListenerContext ctx)
    {
        (int status, string type, byte[] body) reply;
        try
        {
            var ms = new MemoryStream();
            ctx.Request.InputStream.CopyTo(ms);
            reply = Route(ctx.Request.HttpMethod, ctx.Request.RawUrl, ms.ToArray());
        }
        catch (Exception e) { reply = (500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
        try
        {
            var r = ctx.Response;
            r.StatusCode = reply.status;
            r.ContentType = reply.type;
            r.ContentLength64 = reply.body.Length;
            r.OutputStream.Write(reply.body);
            r.Close();
        }
        catch (Exception) { }
    }

    (int, string, byte[]) Route(string method, string rawUrl, byte[] body)
    {
        // CORS proxy: the rest is a whole URL; HttpListener may have collapsed "https://" into "https:/".
        var cors = Regex.Match(rawUrl, "^/+" + Cors + "/+https?:/+(.+)$");
        if (cors.Success) return Route(method, "/" + cors.Groups[1].Value, body);

        int q = rawUrl.IndexOf('?');
        string path = (q < 0 ? rawUrl : rawUrl.Substring(0, q)).Trim('/');
        if (method == "POST" && (path == "ai-prod.sprites.example/predictions" || path == "recolor.sprites.example/predictions"))
            return Predict(path.StartsWith("recolor"), body);
        if (!path.StartsWith(Store + "/")) return NotFound;

        var args = Form(q < 0 ? "" : rawUrl.Substring(q + 1));
        foreach (var kv in Form(Encoding.UTF8.GetString(body))) args.TryAdd(kv.Key, kv.Value);
        string Arg(string name) => args.TryGetValue(name, out var v) ? v : "";
        int IntArg(string name) => int.TryParse(Arg(name), out var n) ? n : 0;
        static object Ids(IEnumerable<Item> items) => items.Select(x => new { id = x.Id }).ToList();

        lock (gate)
        {
            var avatar = avatars.FirstOrDefault(x => x.Id == Arg("id"));
            var sprite = sprites.FirstOrDefault(x => x.Id == Arg("id"));
            switch (method + " " + path.Substring(Store.Length + 1))
            {
                case "POST avatar":
                    avatars.Add(new Item { Id = (++lastId).ToString(), Owner = Arg("owner"), Data = Arg("data") });
                    return Ok(new { id = lastId.ToString() });
                case "GET avatar":
                    return avatar == null ? NotFound : Ok(new { id = avatar.Id, data = avatar.Data });
                case "DELETE avatar":
                    if (!avatars.Remove(avatar)) return NotFound;
                    return Ok(new { });
                case "GET avatar_ids":
                    return Ok(Ids(avatars));
                case "GET avatar_ids_of":
                    return Ok(Ids(avatars.Where(x => x.Owner == Arg("owner"))));
                case "POST sprite":
                    sprites.Add(new Item { Id = (++lastId).ToString(), Owner = Arg("owner"), Data = Arg("data"),
                        InCollection = IntArg("isInCollection"), Width = IntArg("width"), Height = IntArg("height") });
                    return Ok(new { id = lastId.ToString() });
                case "GET sprite":
                    return sprite == null ? NotFound : Ok(new { id = sprite.Id, data = sprite.Data, mapId = (string)null,
                        isInCollection = sprite.InCollection, width = sprite.Width, height = sprite.Height });
                case "GET sprite_ids":
                    return Ok(Ids(sprites.Where(x => x.InCollection == 1)));
                default:
                    return NotFound;
            }
        }
    }

    static (int, string, byte[]) Predict(bool recolor, byte[] body)
    {
        JsonElement input;
        try
        {
            using var doc = JsonDocument.Parse(body);
            input = doc.RootElement.GetProperty("input").Clone();
        }
        catch (Exception) { return BadRequest; }
        if (input.ValueKind != JsonValueKind.Object) return BadRequest;

        JsonElement Get(string name) => input.TryGetProperty(name, out var v) ? v : default;
        string Str(JsonElement e) => e.ValueKind == JsonValueKind.String ? e.GetString() : "";
        List<JsonElement> List(string name) => Get(name).ValueKind == JsonValueKind.Array ? Get(name).EnumerateArray().ToList() : new List<JsonElement>();
        int Num(List<JsonElement> l, int i, int fallback) => i < l.Count && l[i].ValueKind == JsonValueKind.Number ? (int)l[i].GetDouble() : fallback;
        string prompt = Str(Get("prompt"));
        var images = List("images").Select(Str).ToList();
        var names = List("names").Select(Str).ToList();
        var widths = List("widths");
        var heights = List("heights");
        object output;
        if (recolor)
        {
            var (w, h) = images.Count > 0 ? PngSize(images[0]) : (64, 64);
            output = new { remapped = DataUrl(w, h, Hash(prompt)) };
        }
        else if (Str(Get("req_type")) == "description")
        {
            string text = "A " + prompt + " " + Str(Get("type")) + (names.Count > 0 ? " named " + names[0] : "");
            output = new { description = Regex.Replace(text, " +", " ").Trim() };
        }
        else
        {
            var files = new List<string[]>();
            for (int i = 0; i < Math.Max(images.Count, widths.Count); i++)
            {
                var (w, h) = i < images.Count ? PngSize(images[i]) : (64, 64);
                string name = i < names.Count ? names[i] : "";
                files.Add(new[] { DataUrl(Num(widths, i, w), Num(heights, i, h), Hash(prompt + "|" + name)) });
            }
            output = new { file = files };
        }
        return Ok(new { status = "succeeded", output });
    }

    static (int, string, byte[]) Ok(object value) => (200, "application/json", JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions));

    // Query strings and WWWForm bodies (application/x-www-form-urlencoded).
    static Dictionary<string, string> Form(string s) =>
        s.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('=', 2))
            .GroupBy(kv => WebUtility.UrlDecode(kv[0]))
            .ToDictionary(g => g.Key, g => g.First().Length > 1 ? WebUtility.UrlDecode(g.First()[1]) : "");

    // FNV-1a: stable across processes, unlike string.GetHashCode.
    static uint Hash(string s) => Encoding.UTF8.GetBytes(s).Aggregate(2166136261u, (h, b) => (h ^ b) * 16777619);

    // Width and height from the IHDR of a PNG data URL.
    static (int, int) PngSize(string dataUrl)
    {
        try
        {
            var png = Convert.FromBase64String(dataUrl.Substring(dataUrl.IndexOf(',') + 1));
            if (png.Length >= 24) return (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        }
        catch (FormatException) { }
        return (64, 64);
    }

    static string DataUrl(int w, int h, uint colour) => "data:image/png;base64," + Convert.ToBase64String(Png(w, h, colour));

    // Minimal PNG of one solid colour: 8-bit RGBA, one IDAT, filter byte 0 on each scanline.
    static byte[] Png(int w, int h, uint colour)
    {
        w = Math.Clamp(w, 1, 4096);
        h = Math.Clamp(h, 1, 4096);
        byte[] rgba = { (byte)(colour >> 16), (byte)(colour >> 8), (byte)colour, 255 };
        var raw = new byte[(w * 4 + 1) * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) rgba.CopyTo(raw, y * (w * 4 + 1) + 1 + x * 4);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
        ihdr[8] = 8;
        ihdr[9] = 6;
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[data.Length + 12];
        BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
        data.CopyTo(buf, 8);
        uint c = 0xFFFFFFFF;
        for (int i = 4; i < data.Length + 8; i++) c = CrcTable[(c ^ buf[i]) & 0xFF] ^ (c >> 8);
        BinaryPrimitives.WriteUInt32BigEndian(buf.AsSpan(data.Length + 8), ~c);
        s.Write(buf);
    }

    static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();
}
