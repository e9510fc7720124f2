// The stand-in of the app's API server. The client reaches it as its HTTP proxy, so requests come
// in absolute form (GET http://apiv2.example:8080/api/roles) and are routed by path, whatever the
// host. It serves data.json, checks sign-ins against its users, adds registered users (and refuses
// every school code: it is the licence authority), updates a teacher's class, stores ratings,
// answers the real time, serves files/ and zips lessons/<id>/ on request. Users, tokens and
// ratings live in memory. Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:8080
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:8080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    // The client's field names as they are (snake_case, and "IP"), fields included.
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.IncludeFields = true;
    o.SerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All);
});
var app = builder.Build();

// The folder with data.json, files/ and lessons/: --data, else the first parent of the binary
// that holds data.json (stubs/Server when run from its build output).
var dir = builder.Configuration["data"] ?? FindDataDir(AppContext.BaseDirectory);
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "data.json"))).AsObject();
var users = data["users"].Deserialize<List<Account>>(new JsonSerializerOptions { IncludeFields = true });
var tokens = new ConcurrentDictionary<string, Account>();
var ratings = new List<LessonRatingData>();

// The *_size fields are the real byte counts of the files that the URLs name.
foreach (var item in data["grades"].AsArray().Concat(data["schoolLevels"].AsArray()))
    foreach (var key in new[] { "intro", "begin", "chapter", "outro", "credit" })
        if (!string.IsNullOrEmpty((string)item[key])) item[key + "_size"] = FileSize((string)item[key]);
var setting = data["assetControl"];
setting["background_app_size"] = FileSize((string)setting["background_app"]);
setting["music_app_size"] = FileSize((string)setting["music_app"]);

// An https request (CONNECT) through the proxy is refused.
app.Use(async (context, next) =>
{
    if (HttpMethods.IsConnect(context.Request.Method)) context.Response.StatusCode = 405;
    else await next();
});

app.MapGet("/", () => "API server stand-in: OK");
app.MapGet("/api/get-asset-control", () => new { setting });
app.MapGet("/api/roles", () => Ok(data["roles"]));
app.MapGet("/api/grades3", () => Ok(data["grades"]));
app.MapGet("/api/thematic", () => Ok(data["thematic"]));
app.MapGet("/api/provinces", () => Ok(data["provinces"]));
app.MapGet("/api/districts", () => Ok(data["districts"]));
app.MapGet("/api/schoolLevel", () => Ok(data["schoolLevels"]));
app.MapGet("/api/schools", () => Ok(data["schools"]));
app.MapGet("/api/lessons", () => Ok(data["lessons"]));
app.MapGet("/api/notify", () => Ok(data["notify"]));
app.MapGet("/api/contact", () => Ok(data["contact"]));
app.MapGet("/api/getCurrentTime", () => new { now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });

app.MapPost("/api/login", (LoginData body) =>
{
    var user = FindUser(body.email);
    if (user == null || user.password != body.password) return Fail(1, "Email hoặc mật khẩu không đúng.");
    user.last_login = Now();
    user.token = NewToken(user);
    return Ok((UserLoad)user);
});

app.MapPost("/api/register", (SignUpData body) =>
{
    if (!string.IsNullOrWhiteSpace(body.license_key)) return SignUpFail(1, "Mã trường không tồn tại hoặc đã hết hạn.");
    if (string.IsNullOrWhiteSpace(body.email) || string.IsNullOrEmpty(body.password)) return SignUpFail(2, "Chưa nhập email hoặc mật khẩu.");
    if (body.re_password != null && body.re_password != body.password) return SignUpFail(3, "Nhập lại mật khẩu không chính xác.");
    lock (users)
    {
        if (FindUser(body.email) != null) return SignUpFail(4, "Email đã được sử dụng.");
        var user = new Account
        {
            id = users.Max(x => x.id) + 1, email = body.email.Trim(), password = body.password, name = body.name,
            tel = body.tel, role_id = body.role_id, school_id = body.school_id, grade_id = body.grade_id,
            quantity_student = body.quantity_student, class_name = body.class_name, license_key = "",
            created_at = Now(), updated_at = Now(), last_login = Now(),
        };
        users.Add(user);
        user.token = NewToken(user);
        return new { error = (string)null, code = 0, data = (UserLoad)user };
    }
});

app.MapPost("/api/updateTeacherInfo", (ChangeInformation body, HttpRequest request) =>
{
    var header = request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ") ? header["Bearer ".Length..].Trim() : "";
    if (!tokens.TryGetValue(token, out var user)) return Fail(401, "Phiên đăng nhập đã hết hạn, vui lòng đăng nhập lại.");
    user.class_name = body.class_name;
    user.grade_id = body.grade_id;
    user.quantity_student = body.quantity_student;
    user.updated_at = Now();
    return Ok((UserLoad)user, "Cập nhật thông tin thành công.");
});

app.MapPost("/api/rating", (LessonRatingData body) =>
{
    lock (ratings) ratings.Add(body);
    return new { status = 200, message = "Cảm ơn bạn đã gửi đánh giá." };
});

app.MapGet("/api/download-zip", (int lessonId) =>
    ZipFolder(Path.Combine(dir, "lessons", lessonId.ToString())) is { } zip
        ? Results.Bytes(zip, "application/zip", $"{lessonId}.zip")
        : Results.NotFound());

app.MapGet("/api/get-lesson-info/{id:int}", (int id) =>
{
    var lesson = data["lessons"].AsArray().FirstOrDefault(x => (int)x["id"] == id);
    var size = ZipFolder(Path.Combine(dir, "lessons", id.ToString()))?.LongLength ?? 0;
    return new { lesson = new { id, name = (string)lesson?["name"], file_size = size } };
});

app.MapGet("/files/{name}", (string name) =>
    FileBytes(name) is { } bytes
        ? Results.Bytes(bytes, name.EndsWith(".zip") ? "application/zip" : "application/octet-stream", name)
        : Results.NotFound());

app.Run();

// ---- helpers

// Generic so that a user goes out as UserLoad (the declared type), without its password.
object Ok<T>(T payload, string message = "") => new { code = 0, message, error = (string)null, data = payload };
object Fail(int code, string message) => new { code, message, error = message, data = (object)null };
object SignUpFail(int code, string error) => new { error, code, data = (UserLoad)null };

string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

Account FindUser(string email)
{
    lock (users) return users.Find(x => string.Equals(x.email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
}

string NewToken(Account user)
{
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    tokens[token] = user;
    return token;
}

// files/<name>, or files/<folder>/ zipped when <name> is <folder>.zip.
byte[] FileBytes(string name)
{
    var path = Path.Combine(dir, "files", name);
    if (File.Exists(path)) return File.ReadAllBytes(path);
    return name.EndsWith(".zip") ? ZipFolder(Path.Combine(dir, "files", Path.GetFileNameWithoutExtension(name))) : null;
}

long FileSize(string url)
{
    var ok = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.AbsolutePath.StartsWith("/files/");
    return ok ? FileBytes(uri.AbsolutePath["/files/".Length..])?.LongLength ?? 0 : 0;
}

static byte[] ZipFolder(string folder)
{
    if (!Directory.Exists(folder)) return null;
    using var stream = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, stream);
    return stream.ToArray();
}

static string FindDataDir(string start)
{
    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
        if (File.Exists(Path.Combine(d.FullName, "data.json"))) return d.FullName;
    throw new FileNotFoundException("data.json not found; pass --data <folder>");
}

// ---- the client's request and reply shapes (field names as the client's DTOs)

class UserLoad
{
    public int id;
    public string email, name, tel;
    public int school_id, grade_id, quantity_student, role_id, download;
    public string created_at, updated_at, last_login, IP, license_key, token, class_name;
    public int status_change_grade;
    public AssetController assets_background, assets_music;
}

class AssetController { public string url, version; }

// A user as the server keeps it: the reply's fields and the password, never sent.
class Account : UserLoad { public string password; }

class LoginData { public string email, password, device_id; public int ignore; }

class SignUpData
{
    public string name, email, password, re_password, tel;
    public int role_id, quantity_student, grade_id, school_id, school_levels_id, district_id, province_id, area_id;
    public string class_name, license_key, device_id;
    public int ignore;
}

class ChangeInformation { public string email; public int grade_id, quantity_student; public string class_name; }

class LessonRatingData { public int id, rate_point; public string email, comment; }
