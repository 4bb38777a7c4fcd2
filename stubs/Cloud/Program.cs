// Stand-in for the cloud service that BeltaLin.cs calls: sign-in, tokens, registration, homes and device control.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

// Usage: dotnet run --project stubs/Cloud -- <homes.json>   (run stubs/Cloud/setup.sh as root first)
string homesPath = Path.GetFullPath(args[0]);
string certs = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "certs");
int lifetime = int.TryParse(Environment.GetEnvironmentVariable("CLOUD_TOKEN_LIFETIME"), out int seconds) ? seconds : 3600;

var sessions = new ConcurrentDictionary<string, string[]>(); // uuid -> [webview_uri, redirect_uri, code]
var codes = new ConcurrentDictionary<string, string>();      // code -> redirect_uri it was issued with
var tokens = new ConcurrentDictionary<string, (bool User, DateTime Expiry)>();
object gate = new object();
JsonArray homes = null;
DateTime homesTime = DateTime.MinValue;

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(
    X509Certificate2.CreateFromPemFile(Path.Combine(certs, "server.crt"), Path.Combine(certs, "server.key")))));
var app = builder.Build();

// Sign-in service: auth.api.example/prod and /dev.
app.MapGet("/{stage}/generate_authorisation_url", (HttpRequest r, string stage, string uuid, string webview_uri) =>
{
    string redirect = string.Format("https://{0}/{1}/callback", r.Host, stage);
    sessions[uuid] = new[] { webview_uri, redirect, null };
    return Results.Json(new { success = true, url = string.Format("https://{0}/{1}/authorise?uuid={2}&redirect_uri={3}", r.Host, stage, uuid, Uri.EscapeDataString(redirect)) });
});
app.MapGet("/{stage}/authorise", (string uuid) =>
{
    if (uuid == null || !sessions.TryGetValue(uuid, out string[] s))
    {
        return Results.NotFound();
    }
    s[2] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    codes[s[2]] = s[1];
    return Results.Redirect(s[0]);
});
app.MapGet("/{stage}/get_authorization_grant", (string uuid) =>
    uuid != null && sessions.TryGetValue(uuid, out string[] s) && s[2] != null ? Results.Json(new { success = true, code = s[2] }) : Results.Json(new { success = false }));

// Token service: token(-qa).api.example/v1.
app.MapPost("/v1/accesstoken", (HttpRequest r, string grant_type, string code, string redirect_uri) =>
{
    // Only the Basic scheme is checked here; the client id and secret it carries are never
    // verified, whereas an OAuth 2.0 token endpoint authenticates the client before issuing a
    // token.
    if (!r.Headers.Authorization.ToString().StartsWith("Basic "))
    {
        return Fail(401, "Client credentials missing");
    }
    if (grant_type == "authorization_code" && code != null && codes.TryRemove(code, out string issued) && issued == redirect_uri)
    {
        return Issue(true);
    }
    return grant_type == "client_credentials" ? Issue(false) : Fail(400, "Invalid grant");
});

// Registration service: register(-qa).api.example/v1.
app.MapPost("/v1/partner/user/self-register/L2", (HttpRequest r) =>
    Valid(r, true) ? Results.Json(new { email = "user@example.com", username = "user", tenant = "example", level = "L2" }) : Fail(401, "Unauthorized"));

// Home/device service: gateway(-qa).api.example/v1.
app.MapGet("/v1/partner/user/{email}/home/details", (HttpRequest r) =>
{
    if (!Valid(r, false))
    {
        return Fail(401, "Unauthorized");
    }
    lock (gate)
    {
        return Results.Text(Homes().ToJsonString(), "application/json");
    }
});
app.MapPost("/v1/partner/user/{email}/home/{homeId}/device/{deviceId}/{action}", (HttpRequest r, string homeId, string deviceId, string action, JsonObject body) =>
{
    if (!Valid(r, false))
    {
        return Fail(401, "Unauthorized");
    }
    lock (gate)
    {
        JsonObject device = Device(homeId, deviceId);
        if (device == null)
        {
            return Results.Json(new { status = false, message = "Device not found" });
        }
        switch (action)
        {
            case "button-state":
                foreach (string key in new[] { "bttn1AppState", "bttn2AppState" }.Where(k => body[k] != null))
                {
                    device[key] = (string)body[key] == "on" ? 1 : 0;
                }
                break;
            case "led-intensity":
                device["ledIntensity"] = (int)body["ledIntensity"];
                break;
            case "dnd":
                device["dndStatus"] = (bool)body["dnd"] ? "On" : "Off";
                break;
            default:
                return Results.NotFound();
        }
        return Results.Json(new { status = true, message = "OK" });
    }
});
app.MapGet("/v1/partner/user/{email}/home/{homeId}/device/{deviceId}/historical-data", (HttpRequest r, string homeId, string deviceId) =>
{
    if (!Valid(r, false))
    {
        return Fail(401, "Unauthorized");
    }
    lock (gate)
    {
        JsonObject device = Device(homeId, deviceId);
        return device == null ? Fail(404, "Device not found") : Results.Json(new[] { new
        {
            timestamp = DateTime.UtcNow.ToString("o"), temperature = (double?)device["temperature"], humidity = (double?)device["humidity"],
            co2 = (double?)device["co2"], tvoc = (double?)device["tvoc"], pm25 = (double?)device["pm25"]
        } });
    }
});

app.Run();

IResult Fail(int status, string message) => Results.Json(new { message }, statusCode: status);

IResult Issue(bool user)
{
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    tokens[token] = (user, DateTime.UtcNow.AddSeconds(lifetime));
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = lifetime });
}

bool Valid(HttpRequest r, bool userToken)
{
    string auth = r.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth.Substring(7), out var t) && t.Expiry > DateTime.UtcNow && (t.User || !userToken);
}

// The homes file is read again whenever it changes; control changes held in memory last until then.
JsonArray Homes()
{
    DateTime time = File.GetLastWriteTimeUtc(homesPath);
    if (time != homesTime)
    {
        homes = JsonNode.Parse(File.ReadAllText(homesPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsArray();
        homesTime = time;
    }
    return homes;
}

JsonObject Device(string homeId, string deviceId) => Homes().Where(h => (string)h["homeId"] == homeId)
    .SelectMany(h => h["rooms"].AsArray()).SelectMany(room => room["devices"].AsArray())
    .FirstOrDefault(d => (string)d["deviceId"] == deviceId)?.AsObject();
