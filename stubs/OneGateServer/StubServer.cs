// Stand-in for the tenant resolver and the OneGate sign-in service (see Program.cs).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneGateServer;

public sealed class StubServer : IDisposable
{
    private const string SessionCookie = "OGSESSION";

    private readonly HttpListener listener = new HttpListener();
    private readonly JArray tenants;
    private readonly ConcurrentDictionary<string, (JObject Tenant, JObject User)> sessions = new();
    private readonly ConcurrentDictionary<string, Device> devices = new();

    private sealed class Device
    {
        public JObject Tenant;
        public JObject User;
        public string PublicKey;
        public string Secret;
    }

    public StubServer(string tenantsFile)
    {
        tenants = (JArray)JObject.Parse(File.ReadAllText(tenantsFile))["tenants"];
    }

    public string BaseUrl { get; private set; }

    /// <summary>Listens on 127.0.0.1:port; port 0 takes a free one.</summary>
    public void Start(int port)
    {
        if (port == 0)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseUrl = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(BaseUrl + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { break; }
                _ = Task.Run(() => Serve(context));
            }
        });
    }

    public void Dispose() => listener.Close();

    private void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            sessions.TryGetValue(request.Cookies[SessionCookie]?.Value ?? "", out var signedIn);
            switch (request.HttpMethod, path)
            {
                case ("GET", var p) when p.StartsWith("/api/tenants/"):
                    var tenant = FindTenant(Uri.UnescapeDataString(p.Substring("/api/tenants/".Length)));
                    if (tenant == null) { Send(response, 404, "text/plain", "no such tenant"); break; }
                    Send(response, 200, "application/json", new JObject
                    {
                        ["tenantCode"] = tenant["tenantCode"],
                        ["fqdns"] = new JArray(request.Url.Host),
                        ["port"] = request.Url.Port,
                        ["scheme"] = "http",
                    }.ToString());
                    break;
                case ("GET", "/login"):
                    if (signedIn.User != null) Redirect(response, "/loggedin");
                    else Send(response, 200, "text/html", LoginPage(""));
                    break;
                case ("POST", "/login"):
                    var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                    var found = tenants.SelectMany(t => t["users"].Select(u => (Tenant: (JObject)t, User: (JObject)u)))
                        .FirstOrDefault(x => (string)x.User["userId"] == form["userid"] && (string)x.User["password"] == form["password"]);
                    if (found.User == null) { Send(response, 200, "text/html", LoginPage("The user ID or password is wrong.")); break; }
                    StartSession(response, found.Tenant, found.User);
                    Redirect(response, "/top");
                    break;
                case ("GET", "/top" or "/portal" or "/loggedin") when signedIn.User == null:
                    var apId = request.Headers["X-SSB-ApId"];
                    Redirect(response, apId != null && devices.ContainsKey(apId) ? "/ssb/challenge?apid=" + Uri.EscapeDataString(apId) : "/login");
                    break;
                case ("GET", "/top"):
                    Redirect(response, "/portal");
                    break;
                case ("GET", "/portal" or "/loggedin"):
                    Send(response, 200, "text/html", $"<html><head><title>OneGate</title></head><body><h1>OneGate portal</h1><p>{HttpUtility.HtmlEncode(signedIn.User["userId"])}</p></body></html>");
                    break;
                case ("GET", "/api/userinfo") when signedIn.User != null:
                    var user = (JObject)signedIn.User.DeepClone();
                    user.Remove("password");
                    Send(response, 200, "application/json", user.ToString());
                    break;
                case ("POST", "/api/ssb") when signedIn.User != null:
                    Send(response, 200, "application/json", Register(signedIn.Tenant, signedIn.User, new StreamReader(request.InputStream).ReadToEnd()));
                    break;
                case ("GET", "/ssb/challenge"):
                    Challenge(response, query["apid"]);
                    break;
                case ("GET", "/ssb/autoauth"):
                    AutoAuth(response, query["apid"], query["answer"]);
                    break;
                default:
                    Send(response, signedIn.User == null && path.StartsWith("/api/") ? 401 : 404, "text/plain", "not found");
                    break;
            }
        }
        catch (Exception ex)
        {
            Send(response, 500, "text/plain", ex.Message);
        }
    }

    private JObject FindTenant(string code) =>
        tenants.Cast<JObject>().FirstOrDefault(t => string.Equals((string)t["tenantCode"], code, StringComparison.OrdinalIgnoreCase));

    private static string LoginPage(string error) =>
        "<html><head><title>OneGate sign-in</title></head><body><form method=\"post\" action=\"/login\">" +
        $"<p>{HttpUtility.HtmlEncode(error)}</p>" +
        "<input id=\"userid\" name=\"userid\"><input id=\"password\" name=\"password\" type=\"password\">" +
        "<button id=\"submit\" type=\"submit\">Sign in</button></form></body></html>";

    private void StartSession(HttpListenerResponse response, JObject tenant, JObject user)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        sessions[token] = (tenant, user);
        response.AppendHeader("Set-Cookie", $"{SessionCookie}={token}; Path=/; HttpOnly");
    }

    /// <summary>Stores the device's public key under its ApId, a new one unless the user already owns it.</summary>
    private string Register(JObject tenant, JObject user, string body)
    {
        var request = JObject.Parse(body);
        var apId = (string)request["apid"];
        if (apId == null || !devices.TryGetValue(apId, out var device) || device.User != user)
        {
            apId = Guid.NewGuid().ToString("N");
        }
        devices[apId] = new Device { Tenant = tenant, User = user, PublicKey = (string)request["publicKey"] };
        return new JObject { ["apid"] = apId }.ToString();
    }

    private void Challenge(HttpListenerResponse response, string apId)
    {
        if (apId == null || !devices.TryGetValue(apId, out var device))
        {
            Refuse(response, "failed");
            return;
        }
        var secret = RandomNumberGenerator.GetBytes(32);
        device.Secret = Base64Url(secret);
        using var rsa = RSA.Create();
        rsa.ImportRSAPublicKey(FromBase64Url(device.PublicKey), out _);
        response.AppendHeader("X-SSB-Challenge", Base64Url(rsa.Encrypt(secret, RSAEncryptionPadding.OaepSHA1)));
        Send(response, 200, "text/html", "<html><body>Signing in…</body></html>");
    }

    private void AutoAuth(HttpListenerResponse response, string apId, string answer)
    {
        if (apId == null || !devices.TryGetValue(apId, out var device) || device.Secret == null || device.Secret != answer)
        {
            Refuse(response, "failed");
            return;
        }
        device.Secret = null;
        if (devices.Values.Count(x => x.Tenant == device.Tenant) > (int)device.Tenant["licenses"])
        {
            Refuse(response, "license");
            return;
        }
        StartSession(response, device.Tenant, device.User);
        Redirect(response, "/portal");
    }

    private static void Refuse(HttpListenerResponse response, string reason)
    {
        response.AppendHeader("X-SSB-Error", reason);
        Send(response, 403, "text/html", $"<html><body>Automatic sign-in failed: {reason}</body></html>");
    }

    private static void Redirect(HttpListenerResponse response, string location)
    {
        response.StatusCode = 302;
        response.RedirectLocation = location;
        response.Close();
    }

    private static void Send(HttpListenerResponse response, int status, string contentType, string body)
    {
        var bytes = Encoding.UTF8.GetBytes(body);
        response.StatusCode = status;
        response.ContentType = contentType + "; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromBase64Url(string text)
    {
        var s = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }
}
