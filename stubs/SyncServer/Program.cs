// Stand-in for the remote sync server that the app's RemoteApiClient, SyncController and UploadController call:
// an ASP.NET Core minimal API on 127.0.0.1 serving POST /Remote.svc/v1/... (JSON, the binary object stream and the
// multipart upload) and GET /files/... for plans, signatures, photos and markups, all computed from data.json and
// from what the app uploads. Start: dotnet run --project stubs/SyncServer -- --port 5080 [--data <folder>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncServer;

const int ProtocolVersion = 18;
var builder = WebApplication.CreateBuilder(args);
var port = builder.Configuration["port"] ?? "5080";
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var dataDir = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(Path.GetTempPath(), "SyncServer"));
var dataFile = builder.Configuration["data-file"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
Directory.CreateDirectory(dataDir);
var store = Store.Open(dataFile, dataDir);
var app = builder.Build();

app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
});

const string V1 = "/Remote.svc/v1/";

IResult Ok(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8);

async Task<JObject> Body(HttpContext context)
{
    using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
    return Json.Parse(await reader.ReadToEndAsync());
}

string BaseUrl(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

// The signed-in user of the request's Credentials, and the project it names when the user belongs to it.
IResult Check(JObject request, bool needProject, out User user, out ProjectData project)
{
    project = null;
    user = store.UserOfToken(Json.Str(Json.Get(request, "Credentials") ?? request, "AuthenticationToken"));
    if (user == null) return Results.Text("Unknown authentication token: register the profile again.", statusCode: 401);
    if (!needProject) return null;
    int id = Json.Int(request, "ProjectID");
    project = store.ProjectsOf(user).FirstOrDefault(p => p.ProjectID == id);
    return project == null ? Results.Text($"Project {id} is not one of this user's projects.", statusCode: 403) : null;
}

object Registration(User user, string failure) => user == null
    ? new { Success = false, AuthenticationToken = (string)null, FirstName = "", LastName = "", UserID = 0, Message = failure }
    : new { Success = true, AuthenticationToken = store.IssueToken(user), user.FirstName, user.LastName, user.UserID, Message = (string)null };

app.MapPost(V1 + "RegisterUser", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Ok(Registration(store.CheckPassword(Json.Str(request, "EmailAddress"), Json.Str(request, "Password")),
            "The e-mail address or password is not correct. For an account, contact NO_EMAIL_CONFIGURED."));
});

app.MapPost(V1 + "AuthenticateUser", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
    {
        var user = store.CheckPassword(Json.Str(request, "EmailAddress"), Json.Str(request, "Password"));
        return Ok(new { Success = user != null, AuthenticationToken = (string)null, FirstName = user?.FirstName ?? "", LastName = user?.LastName ?? "",
            UserID = user?.UserID ?? 0, Message = user == null ? "The password is not correct." : null });
    }
});

app.MapPost(V1 + "Projects", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Check(request, false, out var user, out _)
            ?? Ok(new { Projects = store.ProjectsOf(user).Select(p => new { p.ProjectID, p.Name, p.AccountName, p.IsArchived }) });
});

app.MapPost(V1 + "GetProjectBinaryState", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Check(request, true, out _, out var p)
            ?? Ok(new { p.ProjectID, ProjectName = p.Name, StorageKey = (string)null, StorageUrl = (string)null, FileSizeBytes = 0L, IsAvailable = false, State = 0 });
});

app.MapPost(V1 + "SyncState", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
    {
        if (Json.Int(request, "ProtocolVersion") != ProtocolVersion)
            return Ok(new { ObjectCount = 0, FileSize = 0UL, State = 1 });
        return Check(request, true, out _, out var p)
            ?? Ok(new { ObjectCount = store.Changes(p, Json.Int(request, "Delta")).Count(), FileSize = 0UL, State = 0 });
    }
});

// Frames of every change above the client's delta, by TransactionID, separated by 0x02; 0x04 is the last byte.
app.MapPost(V1 + "ObjectStream", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
    {
        if (Json.Int(request, "ProtocolVersion") != ProtocolVersion)
            return Results.Text("ClientOutOfDate: protocol version 18 is needed.", statusCode: 400);
        var denied = Check(request, true, out _, out var p);
        if (denied != null) return denied;
        var stream = new MemoryStream();
        foreach (var o in store.Changes(p, Json.Int(request, "Delta")))
        {
            if (stream.Length > 0) stream.WriteByte(2);
            var bytes = Encoding.UTF8.GetBytes(store.Frame(p, o, BaseUrl(c)));
            stream.Write(bytes, 0, bytes.Length);
        }
        stream.WriteByte(4);
        return Results.Bytes(stream.ToArray(), "application/octet-stream");
    }
});

app.MapPost(V1 + "GetProgressSchedulesSearchedRecords", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Check(request, true, out _, out var p) ?? Ok(new { ProgressSchedulesSearchedRecords = store.ScheduleSearch(p) });
});

app.MapPost(V1 + "GetMatchingRecordDefinition", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Check(request, true, out var u, out var p) ?? Ok(store.VisibleRecordDefinitions(p, u));
});

app.MapPost(V1 + "GetMatchingRecords", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Check(request, true, out var u, out var p) ?? Ok(store.VisibleRecords(p, u));
});

app.MapPost(V1 + "GetMatchingPlans", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
        return Check(request, true, out var u, out var p) ?? Ok(store.VisiblePlans(p, u));
});

async Task<List<Part>> Parts(HttpContext c)
{
    var body = new MemoryStream();
    await c.Request.Body.CopyToAsync(body);
    return Multipart.Parse(body.ToArray(), Multipart.Boundary(c.Request.ContentType) ?? "");
}

app.MapPost(V1 + "SubmitFramesAndFiles", async (HttpContext c) =>
{
    var parts = await Parts(c);
    var info = Json.Parse(parts.FirstOrDefault(x => x.Name == "UploadInformation")?.Text);
    lock (store)
        return Check(info, true, out var u, out var p) ?? Ok(new Upload(store, p, u).Apply(info, parts));
});

// Patches the service menu may fetch: the files in the data folder's "patches" folder, for a user with the service menu.
app.MapPost(V1 + "GetDebugState", async (HttpContext c) =>
{
    var request = await Body(c);
    lock (store)
    {
        var denied = Check(request, false, out var user, out _);
        if (denied != null) return denied;
        var patches = new DirectoryInfo(Path.Combine(dataDir, "patches"));
        var files = user.ServiceMenu && patches.Exists ? patches.GetFiles().OrderBy(f => f.Name).ToList() : new List<FileInfo>();
        return Ok(new
        {
            ServiceMenuEnabled = store.Users.Any(u => u.UserID == user.UserID && u.ServiceMenu),
            AvailableFiles = files.Select((f, i) => new
            {
                ID = i + 1, Filename = f.Name, UploadDate = f.LastWriteTimeUtc, URL = $"{BaseUrl(c)}/patches/{Uri.EscapeDataString(f.Name)}", FileSize = (int)f.Length
            })
        });
    }
});

// The debug data upload (the app's IRemoteApi.SyncAttachment): a "FileRequest" part {Credentials, UploadType,
// FileData, ProjectID}, then the file; kept in the data folder's "debug-uploads" folder, for a user with the service menu.
app.MapPost(V1 + "SyncAttachment", async (HttpContext c) =>
{
    var parts = await Parts(c);
    var info = Json.Parse(parts.FirstOrDefault(x => x.FileName == null)?.Text);
    var file = parts.FirstOrDefault(x => x.FileName != null);
    lock (store)
    {
        if (Check(info, false, out var user, out _) != null)
            return Ok(new { UploadSuccessful = false, ErrorMessage = "Unknown authentication token." });
        if (!user.ServiceMenu)
            return Ok(new { UploadSuccessful = false, ErrorMessage = "The service menu is not enabled for this user." });
        if (file == null)
            return Ok(new { UploadSuccessful = false, ErrorMessage = "No file was sent." });
        var name = Path.GetFileName(Json.Str(Json.Parse(Json.Str(info, "FileData")), "Filename") ?? file.FileName);
        var folder = Directory.CreateDirectory(Path.Combine(dataDir, "debug-uploads")).FullName;
        File.WriteAllBytes(Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-user{user.UserID}-{name}"), file.Data);
        return Ok(new { UploadSuccessful = true, ErrorMessage = (string)null });
    }
});

IResult Download(string folder, string name)
{
    var path = Path.Combine(folder, Path.GetFileName(name));
    if (!File.Exists(path)) return Results.NotFound();
    var type = Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".mp4" => "video/mp4", ".pdf" => "application/pdf", _ => "application/octet-stream"
    };
    return Results.File(File.ReadAllBytes(path), type);
}

app.MapGet("/files/{name}", (string name) => Download(store.FilesDir, name));
app.MapGet("/patches/{name}", (string name) => Download(Path.Combine(dataDir, "patches"), name));

app.Lifetime.ApplicationStarted.Register(() =>
{
    Console.WriteLine($"SyncServer (stand-in for the remote sync server) on {string.Join(", ", app.Urls)}");
    Console.WriteLine($"Data file {dataFile}; uploads and state in {dataDir}");
    foreach (var p in store.Projects)
        Console.WriteLine($"Project {p.ProjectID} \"{p.Name}\": {p.Objects.Count} objects, last TransactionID {p.Objects.Max(o => o.Tx)}");
    Console.WriteLine($"In the app, enter the server as {new Uri(app.Urls.First()).Authority}");
});
app.Run();
