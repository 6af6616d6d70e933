using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CsCore.Properties;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CsCore
{
    /// <summary>
    /// The tenant's OneGate server as WebView2 meets it: its pages, the sign-in, the registration of
    /// this PC as an SSB device, and the browser's automatic sign-in with that device's key.
    /// Pages: /login, /top, /portal, /loggedin, /ssb/challenge, /ssb/autoauth; API: /api/userinfo, /api/ssb.
    /// </summary>
    public class OneGateWebAPI : IDisposable
    {
        public const string ApIdHeader = "X-SSB-ApId";
        public const string ChallengeHeader = "X-SSB-Challenge";
        public const string ErrorHeader = "X-SSB-Error";

        private readonly ConditionalWeakTable<CoreWebView2, object> filteredWebViews = new ConditionalWeakTable<CoreWebView2, object>();
        private SSBSession session;
        private OneGateUserInfo userInfo;
        private CertificateInfo certificateInfo;
        private bool proxyCredentialTried;

        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
        public ProxyInfo ProxyInfo { get; set; } = new ProxyInfo();
        public bool IsLoggedOn { get; private set; }
        public bool MutuallyTrustedCertificatesIsEmpty { get; private set; }

        public string UrlLogin => Url("/login");
        public string FaviConUrl => Url("/favicon.ico");

        private string Url(string pathAndQuery) => ConnectionInfo.BaseUrl + pathAndQuery;

        public bool IsOneGate(string url) => IsOneGate(url, out _);

        private bool IsOneGate(string url, out Uri uri)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && !ConnectionInfo.IsFQDNSEmpty
                && string.Equals(uri.Host, ConnectionInfo.Server, StringComparison.OrdinalIgnoreCase) && uri.Port == ConnectionInfo.Port;
        }

        private bool IsPage(string url, string path)
        {
            return IsOneGate(url, out var uri) && string.Equals(uri.AbsolutePath.TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsLoginUrl(string url) => IsPage(url, "/login");
        public bool IsTopUrl(string url) => IsPage(url, "/top");
        public bool IsPortalUrl(string url) => IsPage(url, "/portal");
        public bool IsLoggedinUrl(string url) => IsPage(url, "/loggedin");
        public bool IsChallengeUrl(string url) => IsPage(url, "/ssb/challenge");
        public bool IsAutoAuth(string url) => IsPage(url, "/ssb/autoauth");

        /// <summary>The browser process: takes the connection, proxy and SSB session handed over.</summary>
        public void InitializeFromOptions(Options options, CoreWebView2 coreWebView2)
        {
            ConnectionInfo = options.ConnectionInfo;
            ProxyInfo = options.ProxyInfo;
            userInfo = options.UserInfo;
            certificateInfo = options.CertificateInfo;
            if (session == null && !string.IsNullOrEmpty(options.RSAKey))
            {
                session = new SSBSession { ApId = options.ApId, EmployeeId = options.EmployeeId };
                session.ImportRSAKey(options.RSAKey);
            }
        }

        public void AddWebResourceRequestedFilter(CoreWebView2 coreWebView2)
        {
            if (filteredWebViews.TryGetValue(coreWebView2, out _) || ConnectionInfo.IsFQDNSEmpty)
            {
                return;
            }
            filteredWebViews.Add(coreWebView2, null);
            coreWebView2.AddWebResourceRequestedFilter(Url("/*"), CoreWebView2WebResourceContext.All);
        }

        /// <summary>OneGate requests carry this PC's ApId, so the server can sign it in again.</summary>
        public void ModifyHeader(CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (session?.ApId != null && IsOneGate(e.Request.Uri))
            {
                e.Request.Headers.SetHeader(ApIdHeader, session.ApId);
            }
        }

        /// <summary>
        /// The stored certificate when the server trusts it, else the user's choice, which is stored.
        /// </summary>
        public void HandleClientCertificateRequested(CoreWebView2ClientCertificateRequestedEventArgs e, IntPtr ownerHwnd = default)
        {
            var certificates = e.MutuallyTrustedCertificates;
            MutuallyTrustedCertificatesIsEmpty = certificates.Count == 0;
            if (MutuallyTrustedCertificatesIsEmpty)
            {
                e.Handled = true;
                return;
            }
            var db = new SettingDatabase();
            var stored = db.GetSelectedCert();
            var selected = certificates.FirstOrDefault(x => stored != null && x.ToX509Certificate2().Thumbprint == stored.Hash);
            if (selected == null)
            {
                var collection = new X509Certificate2Collection(certificates.Select(x => x.ToX509Certificate2()).ToArray());
                var chosen = X509Certificate2UI.SelectFromCollection(collection, Resources.RsStrMsgSelectClientCertificate,
                    Resources.RsStrMsgSelectClientCertificate, X509SelectionFlag.SingleSelection, ownerHwnd);
                if (chosen.Count == 0)
                {
                    e.Cancel = true;
                    return;
                }
                selected = certificates.First(x => x.ToX509Certificate2().Thumbprint == chosen[0].Thumbprint);
                db.SaveSelectedCert(new SelectedCertInfo().FromCert(chosen[0]));
            }
            var cert = selected.ToX509Certificate2();
            certificateInfo = new CertificateInfo
            {
                SubjectCN = cert.GetNameInfo(X509NameType.SimpleName, false),
                SerialNumber = cert.SerialNumber,
                NotAfter = cert.NotAfter,
            };
            e.SelectedCertificate = selected;
            e.Handled = true;
        }

        public void ClearSelectedCert()
        {
            new SettingDatabase().ClearSelectedCert();
        }

        private bool IsProxyChallenge(string uri)
        {
            return !string.IsNullOrEmpty(ProxyInfo?.Uri) && Uri.TryCreate(uri, UriKind.Absolute, out var target)
                && Uri.TryCreate(ProxyInfo.Uri, UriKind.Absolute, out var proxy)
                && string.Equals(target.Authority, proxy.Authority, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Answers the proxy with the known credentials once, then with what the user enters;
        /// done(true) when the user cancels or enters nothing.
        /// </summary>
        public void HandleBasicAuthenticationRequestedForLogonProcess(CoreWebView2BasicAuthenticationRequestedEventArgs e, Action<bool> done)
        {
            if (!IsProxyChallenge(e.Uri))
            {
                return;
            }
            if (ProxyInfo.Empty || proxyCredentialTried)
            {
                var credential = Util.PromptProxyCredential(ProxyInfo.Uri);
                if (string.IsNullOrEmpty(credential?.UserName) || string.IsNullOrEmpty(credential.Password))
                {
                    e.Cancel = true;
                    done(true);
                    return;
                }
                ProxyInfo.UserName = credential.UserName;
                ProxyInfo.Password = credential.Password;
            }
            proxyCredentialTried = true;
            e.Response.UserName = ProxyInfo.UserName;
            e.Response.Password = ProxyInfo.Password;
            done(false);
        }

        /// <summary>Answers the proxy once with the credentials handed over; the browser's own handler does the rest.</summary>
        public void HandleBasicAuthenticationRequestedForBrowserProcess(CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {
            if (IsProxyChallenge(e.Uri) && !ProxyInfo.Empty && !proxyCredentialTried)
            {
                proxyCredentialTried = true;
                e.Response.UserName = ProxyInfo.UserName;
                e.Response.Password = ProxyInfo.Password;
            }
        }

        /// <summary>After sign-in, with the signed-in WebView2's cookies.</summary>
        public async Task Activate(CoreWebView2 coreWebView2)
        {
            var cookies = await coreWebView2.CookieManager.GetCookiesAsync(ConnectionInfo.BaseUrl);
            await Activate(string.Join("; ", cookies.Select(x => $"{x.Name}={x.Value}")));
        }

        /// <summary>
        /// Reads the user, registers this PC as an SSB device, and stores its ApId and the connection.
        /// </summary>
        internal async Task Activate(string cookieHeader)
        {
            using var client = Util.CreateHttpClient(ProxyInfo);
            client.DefaultRequestHeaders.Add("Cookie", cookieHeader);
            userInfo = JsonConvert.DeserializeObject<OneGateUserInfo>(await Send(client, HttpMethod.Get, "/api/userinfo", null));

            var db = new SettingDatabase();
            session ??= new SSBSession();
            session.EmployeeId = userInfo.EmployeeId;
            session.ApId = db.GetApId(ConnectionInfo.TenantCode, userInfo.EmployeeId);
            var registered = JObject.Parse(await Send(client, HttpMethod.Post, "/api/ssb", session.ToSSBAddJson()));
            session.ApId = (string)registered["apid"];

            db.SaveApId(ConnectionInfo.TenantCode, userInfo.EmployeeId, session.ApId);
            db.SaveConnectionInfo(ConnectionInfo);
            IsLoggedOn = true;
        }

        private async Task<string> Send(HttpClient client, HttpMethod method, string path, string json)
        {
            using var request = new HttpRequestMessage(method, Url(path));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            using var response = await client.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"{Resources.RsStrMsgActivateFailed} (HTTP {(int)response.StatusCode})");
            }
            return body;
        }

        /// <summary>The options the browser process starts with.</summary>
        public Options ToOptions(string launchUrl, string homeUrl, string cacheDir)
        {
            return new Options
            {
                ChildProcess = true,
                LaunchUrl = launchUrl,
                HomeUrl = homeUrl,
                CacheDir = cacheDir,
                ConnectionInfo = ConnectionInfo,
                ProxyInfo = ProxyInfo,
                UserInfo = userInfo,
                CertificateInfo = certificateInfo,
                ApId = session?.ApId,
                EmployeeId = session?.EmployeeId,
                RSAKey = session?.ExportRSAKey(),
                LoginProcessId = Environment.ProcessId,
                LoginWindowHandle = Process.GetCurrentProcess().MainWindowHandle.ToInt64(),
            };
        }

        /// <summary>
        /// The browser's automatic sign-in: answers the server's challenge, and turns a refused answer
        /// into OneGateAutoLoginFailedException with the browser's exit code.
        /// </summary>
        public Task WebResourceResponseReceived(CoreWebView2WebResourceResponseReceivedEventArgs e, CoreWebView2 coreWebView2)
        {
            var url = e.Request.Uri;
            var headers = e.Response.Headers;
            if (IsChallengeUrl(url) && headers.Contains(ChallengeHeader))
            {
                coreWebView2.Navigate(AnswerChallenge(headers.GetHeader(ChallengeHeader)));
            }
            else if (IsAutoAuth(url) && e.Response.StatusCode >= 400)
            {
                throw AutoLoginFailed(headers.Contains(ErrorHeader) ? headers.GetHeader(ErrorHeader) : null);
            }
            return Task.CompletedTask;
        }

        /// <summary>The auto-auth URL that answers a challenge.</summary>
        internal string AnswerChallenge(string challenge)
        {
            var answer = session?.Decrypt(challenge) ?? throw AutoLoginFailed(null);
            return Url($"/ssb/autoauth?apid={Uri.EscapeDataString(session.ApId ?? "")}&answer={answer}");
        }

        internal static OneGateAutoLoginFailedException AutoLoginFailed(string reason)
        {
            var exitCode = reason switch
            {
                "certificate" => BrowserProcessExitCode.AutoLoginCertificateError,
                "license" => BrowserProcessExitCode.AutoLoginNoLicense,
                _ => BrowserProcessExitCode.AutoLoginFailed,
            };
            return new OneGateAutoLoginFailedException(exitCode, $"{Resources.RsStrMsgAutoLoginFailed} ({reason})");
        }

        public void Dispose()
        {
            session?.Dispose();
            session = null;
        }
    }
}
