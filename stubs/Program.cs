// Stand-in for the shop's web server and the outside services the program calls (Amazon S3, the
// shipping quote service, the postcode look-up). It is not the real server: it answers every
// request from its own data files in data/ and records what the program sends, with real ids, in
// records.json under the state folder (STUB_STATE, default ./state). Sign-in is a plain stand-in
// that returns the stored user record; chargeCard is a billing stand-in that answers unpaid
// unless a test's own call to /stub/billing has set it to accept.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
var stateDir = Path.GetFullPath(Environment.GetEnvironmentVariable("STUB_STATE") ?? "state");
Directory.CreateDirectory(stateDir);
var recordsFile = Path.Combine(stateDir, "records.json");
var records = File.Exists(recordsFile) ? JsonNode.Parse(File.ReadAllText(recordsFile))!.AsObject() : new JsonObject();
var gate = new object();
var acceptCards = false;

JsonNode Data(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name)))!;

async Task<JsonObject> Body(HttpRequest request)
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    return text.Trim().Length == 0 ? new JsonObject() : JsonNode.Parse(text)!.AsObject();
}

string Str(JsonObject body, string key) => body[key]?.ToString() ?? "";

JsonArray Table(string name)
{
    if (records[name] is not JsonArray table)
    {
        table = new JsonArray();
        records[name] = table;
    }
    return table;
}

// Stores one record under a new id (one more than the table's highest) and returns that id.
int Record(string table, JsonObject body)
{
    lock (gate)
    {
        var rows = Table(table);
        var id = rows.Count == 0 ? 1 : rows.Max(r => (int)r!["id"]!) + 1;
        body["id"] = id;
        rows.Add(body);
        File.WriteAllText(recordsFile, records.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        return id;
    }
}

IResult Text(object value) => Results.Text(value.ToString()!, "text/plain");

app.MapPost("/appConn3/getVersionMac.php", () => Results.Text(Data("version.json").ToJsonString(), "application/json"));
app.MapPost("/appConn3/getVersionPC.php", () => Results.Text(Data("version.json").ToJsonString(), "application/json"));

// The installer download: a placeholder file for Windows and macOS only.
app.MapGet("/appConn3/downloadPP.php", (HttpContext context, string os) =>
{
    if (os != "Windows" && os != "MacOS") return Results.NotFound();
    context.Response.Headers.ContentDisposition = "attachment; filename=\"DraleLio-" + os + "-installer.txt\"";
    return Results.Bytes(Encoding.UTF8.GetBytes("Installer stand-in for " + os + "\n"), "application/octet-stream");
});

// Sign-in stand-in: the stored record of that e-mail (the program checks the password itself).
app.MapPost("/appConn3/connect.php", async (HttpRequest request) =>
{
    var email = Str(await Body(request), "userEmail");
    var users = Data("users.json").AsArray().Where(u => string.Equals(u!["userEmail"]!.ToString(), email, StringComparison.OrdinalIgnoreCase));
    return Results.Text(new JsonArray(users.Select(u => u!.DeepClone()).ToArray()).ToJsonString(), "application/json");
});

app.MapPost("/appConn3/getMouldings.php", () => Results.Text(Data("mouldings.json").ToJsonString(), "application/json"));
app.MapPost("/appConn3/loadPrices.php", () => Results.Text(Data("prices.json").ToJsonString(), "application/json"));

// Moulding images are blank placeholders (missing art).
app.MapGet("/mouldings/{name}", (string name) =>
    Data("mouldings.json").AsArray().Any(m => m!["mouldingTypeId"] + ".jpg" == name)
        ? Results.File(Path.Combine(dataDir, "moulding.jpg"), "image/jpeg")
        : Results.NotFound());

// The sizes this user has ordered: the seeded ones in data/ordered.json and those recorded since.
app.MapPost("/appConn3/getCommonSizeList.php", async (HttpRequest request) =>
{
    var body = await Body(request);
    var userId = Str(body, "userId");
    var type = Str(body, "productType");
    var seeded = Data("ordered.json");
    lock (gate)
    {
        if (type == "3")
        {
            var mounts = seeded["mounts"]!.AsArray().Where(m => m!["userId"]!.ToString() == userId)
                .Select(m => (W: (double)m!["width"]!, H: (double)m["height"]!, OW: (double)m["openingWidth"]!, OH: (double)m["openingHeight"]!))
                .Concat(Table("mounts").Where(m => Str(m!.AsObject(), "link_userId") == userId)
                    .Select(m => (W: double.Parse(Str(m!.AsObject(), "mount_width")), H: double.Parse(Str(m.AsObject(), "mount_height")),
                        OW: double.Parse(Str(m.AsObject(), "mount_openingWidth")), OH: double.Parse(Str(m.AsObject(), "mount_openingHeight")))))
                .Distinct()
                .Select(m => new JsonObject { ["Width"] = m.W, ["Height"] = m.H, ["OpeningWidth"] = m.OW, ["OpeningHeight"] = m.OH });
            return Results.Text(new JsonArray(mounts.ToArray<JsonNode?>()).ToJsonString(), "application/json");
        }
        var (seedName, table, prefix) = type switch
        {
            "0" => ("canvases", "canvases", "canvas"),
            "1" => ("frames", "frames", "frame"),
            _ => ("glassless", "glassless", "glassless"),
        };
        var sizes = seeded[seedName]!.AsArray().Where(s => s!["userId"]!.ToString() == userId)
            .Select(s => (W: s!["width"]!.ToString(), H: s["height"]!.ToString()))
            .Concat(Table(table).Where(s => Str(s!.AsObject(), "link_userId") == userId)
                .Select(s => (W: Str(s!.AsObject(), prefix + "_width"), H: Str(s.AsObject(), prefix + "_height"))))
            .Distinct()
            .Select(s => new JsonObject { ["Width"] = s.W, ["Height"] = s.H });
        return Results.Text(new JsonArray(sizes.ToArray<JsonNode?>()).ToJsonString(), "application/json");
    }
});

// The shop's multi-frame layouts: names, sizes and openings as three arrays joined by '|'.
app.MapPost("/appConn3/getMultiList.php", () =>
{
    var multis = Data("multis.json");
    return Text(multis["names"]!.ToJsonString() + "|" + multis["sizes"]!.ToJsonString() + "|" + multis["openings"]!.ToJsonString());
});

foreach (var (path, table) in new[] { ("newOrder", "orders"), ("newCanvas", "canvases"), ("newFrame", "frames"),
             ("newGlassless", "glassless"), ("newMultiFrame", "multiFrames"), ("newMultiFrameOpening", "openings"),
             ("newMount", "mounts"), ("newPayment", "payments"), ("newDropShippingAddress", "dropShipping"),
             ("updateUploadStatus", "uploadStatus"), ("orderUploaded", "ordersUploaded") })
{
    app.MapPost("/appConn3/" + path + ".php", async (HttpRequest request) => Text(Record(table, await Body(request))));
}

// Billing stand-in: unpaid unless a test's own call has set it to accept.
app.MapPost("/appConn3/chargeCard.php", async (HttpRequest request) =>
{
    var body = await Body(request);
    if (!acceptCards) return Text("Error: card declined (billing stand-in)");
    return Text("ch_standin_" + Record("charges", body));
});
app.MapPost("/stub/billing", (bool accept) => { acceptCards = accept; return Text(accept); });
app.MapGet("/stub/records", () => { lock (gate) return Results.Text(records.ToJsonString(), "application/json"); });

// S3 stand-in (path style): each uploaded object is stored as a file under state/s3/{bucket}/{key}.
app.MapPut("/{bucket}/{**key}", async (HttpRequest request, string bucket, string key) =>
{
    using var buffer = new MemoryStream();
    await request.Body.CopyToAsync(buffer);
    var bytes = buffer.ToArray();
    var sha = request.Headers["x-amz-content-sha256"].ToString();
    if (sha.StartsWith("STREAMING-") || request.Headers.ContentEncoding.ToString().Contains("aws-chunked"))
    {
        bytes = DecodeAwsChunked(bytes);
    }
    var file = Path.Combine(stateDir, "s3", bucket, key.Replace('/', Path.DirectorySeparatorChar));
    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
    await File.WriteAllBytesAsync(file, bytes);
    request.HttpContext.Response.Headers.ETag = "\"" + Convert.ToHexString(System.Security.Cryptography.MD5.HashData(bytes)).ToLowerInvariant() + "\"";
    return Results.Ok();
});

// Shipping quote stand-in: each service's price is computed from the parcels sent.
app.MapPost("/api/deliveryservices", async (HttpRequest request) =>
{
    var body = await Body(request);
    var packages = body["packages"]!.AsArray();
    var weight = packages.Sum(p => (double)p!["weight"]!);
    var volume = packages.Sum(p => (double)p!["height"]! * (double)p["width"]! * (double)p["length"]!);
    var services = new JsonArray(Data("shipping.json").AsArray().Select(s => (JsonNode)new JsonObject
    {
        ["carrier"] = s!["carrier"]!.ToString(),
        ["carrier_name"] = s["carrier_name"]!.ToString(),
        ["service_name"] = s["service_name"]!.ToString(),
        ["service_code"] = s["service_code"]!.ToString(),
        ["total_price"] = Math.Round((double)s["base"]! + (double)s["perKg"]! * weight + (double)s["perCubicMetre"]! * volume, 2),
        ["currency"] = "AUD",
    }).ToArray());
    return Results.Text(new JsonObject { ["success"] = true, ["services"] = services, ["errors"] = new JsonArray() }.ToJsonString(), "application/json");
});

// Postcode look-up stand-in, from data/postcodes.json.
app.MapGet("/au-postcodes/{postcode}", (string postcode) =>
{
    var locations = Data("postcodes.json")[postcode]?.DeepClone() ?? new JsonArray();
    return Results.Text(new JsonObject { ["Status"] = "OK", ["Locations"] = locations }.ToJsonString(), "application/json");
});

app.Run();

// aws-chunked body: "<hex size>[;extensions]\r\n<data>\r\n" repeated, ended by a zero-size chunk and
// optional trailers.
static byte[] DecodeAwsChunked(byte[] body)
{
    using var output = new MemoryStream();
    var pos = 0;
    while (pos < body.Length)
    {
        var lineEnd = Array.IndexOf(body, (byte)'\n', pos);
        if (lineEnd < 0) break;
        var header = Encoding.ASCII.GetString(body, pos, lineEnd - pos).TrimEnd('\r');
        var size = Convert.ToInt32(header.Split(';')[0], 16);
        pos = lineEnd + 1;
        if (size == 0) break;
        output.Write(body, pos, size);
        pos += size + 2;
    }
    return output.ToArray();
}
namespace Stubs { public class StubMarker { } }
