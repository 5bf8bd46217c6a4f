// Stand-in for the IxmeZa platform's server: the creator logins, template list, uploads and SDK
// versions that the editor SDK reads. Data comes from a JSON file (--data PATH, by default data.json
// beside the program); each upload is kept in a folder of its own under --uploads (by default
// uploads/ beside the data file).
//   dotnet run --project stubs/PlatformServer -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Concurrent;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

// Each request rereads the data file, so edits take effect without a restart. The creator-auths
// route maps a fresh random hex token to the matching creator in an in-memory dictionary, and the
// graphql and upload routes accept a request only if its Bearer token is in that dictionary, so
// tokens are lost when the program stops. Upload folders are numbered from a counter that starts
// at zero on each run. The SDK archive is built on request and holds only a package.json naming
// the requested version.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
if (app.Configuration["urls"] == null) app.Urls.Add("http://127.0.0.1:5080");
string dataPath = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
string uploads = app.Configuration["uploads"] ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath)), "uploads");
var tokens = new ConcurrentDictionary<string, JsonNode>();
int uploadCount = 0;

JsonNode Data() => JsonNode.Parse(File.ReadAllText(dataPath));

IResult Json(object body, int status = 200) =>
    Results.Content(JsonSerializer.Serialize(body), "application/json", Encoding.UTF8, status);

IResult Error(int status, string message) => Json(new { error = new { message } }, status);

JsonNode Creator(HttpRequest request)
{
    string auth = request.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth.Substring(7), out var creator) ? creator : null;
}

app.MapGet("/vr/api/v1/cms/creator-auths", (HttpRequest request) =>
{
    string key = request.Headers["X-API-KEY"].ToString();
    var creator = Data()["creators"].AsArray().FirstOrDefault(c => (string)c["apiKey"] == key);
    if (creator == null) return Json(new { data = new object[0] });
    string jwt = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
    tokens[jwt] = creator;
    return Json(new { data = new[] { new { attributes = new { jwt, expiredTime = (string)creator["expiredTime"], userId = (string)creator["userId"] } } } });
});

app.MapPost("/vr/api/v1/cms/graphql", async (HttpRequest request) =>
{
    if (Creator(request) == null) return Error(401, "Invalid token");
    // the filters that the posted query names
    string query = (string)(await JsonNode.ParseAsync(request.Body))?["query"] ?? "";
    var endsWith = Regex.Match(query, @"name:\s*\{\s*not:\s*\{\s*endsWith:\s*""([^""]*)""");
    var isCreator = Regex.Match(query, @"isCreator:\s*\{\s*eq:\s*(true|false)");
    var templates = Data()["templates"].AsArray()
        .Where(t => !endsWith.Success || !((string)t["name"]).EndsWith(endsWith.Groups[1].Value))
        .Where(t => !isCreator.Success || t["isCreator"] == null || (bool)t["isCreator"] == bool.Parse(isCreator.Groups[1].Value));
    // each template in the shape that the query asks for: data[] of id and attributes
    return Json(new { data = new { templates = new { data = templates.Select(t => new
    {
        id = t["id"],
        attributes = new
        {
            name = t["name"],
            scenes = new { data = t["scenes"].AsArray().Select(s => new { attributes = s }) },
            previewImage = new { data = new { attributes = t["previewImage"] } }
        }
    }) } } });
});

app.MapPost("/vr/api/v1/cms/upload", async (HttpRequest request) =>
{
    if (Creator(request) == null) return Error(401, "Invalid token");
    if (!request.HasFormContentType) return Error(400, "No files were uploaded");
    var form = await request.ReadFormAsync();
    if (form.Files.Count == 0) return Error(400, "No files were uploaded");
    string tid = request.Query["tid"], pid = request.Query["pid"];
    string id = tid ?? pid;
    if (!Data()["templates"].AsArray().Any(t => t["id"].ToString() == id)) return Error(404, $"Template {id} not found");

    string folder = Path.Combine(uploads, $"{Interlocked.Increment(ref uploadCount):D3}-{(tid != null ? "tid" : "pid")}{id}");
    Directory.CreateDirectory(folder);
    foreach (var file in form.Files)
    {
        using var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
        await file.CopyToAsync(stream);
    }
    var fields = form.ToDictionary(f => f.Key, f => f.Value.ToString());
    fields["query"] = request.QueryString.ToString();
    fields["apiKey"] = request.Headers["X-API-Key"].ToString();
    File.WriteAllText(Path.Combine(folder, "fields.json"), JsonSerializer.Serialize(fields));

    if (tid != null) return Json(new { url = $"{request.Scheme}://{request.Host}/vr/html/sandbox/?tid={tid}" });
    return Json(new { data = new { pid, files = form.Files.Select(f => f.FileName) } });
});

app.MapGet("/vr/pus/sdk-version.json", () => Json(new { version = (string)Data()["sdkVersion"] }));

app.MapGet("/vr/pus/sdk/{file}", (string file) =>
{
    var match = Regex.Match(file, @"^torrero-land-sdk-(.+)\.tgz$");
    if (!match.Success) return Results.NotFound();
    var package = JsonSerializer.SerializeToUtf8Bytes(new { name = "com.torrero.torrero-land", version = match.Groups[1].Value });
    var tgz = new MemoryStream();
    using (var gzip = new GZipStream(tgz, CompressionLevel.Optimal, true))
    using (var tar = new TarWriter(gzip))
    {
        tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "package/package.json") { DataStream = new MemoryStream(package) });
    }
    return Results.File(tgz.ToArray(), "application/gzip", file);
});

app.Run();
