using System.Diagnostics;
using Newtonsoft.Json;

namespace CsCore
{
    /// <summary>
    /// The command line options of the login program, and the options it hands to the browser
    /// process. The hand-over is this object as JSON in the environment variable HandOverVariable,
    /// which only the started process and its user can read; ParseAndLoad reads it back and clears it.
    /// </summary>
    public class Options
    {
        public const string HandOverVariable = "SECUREBROWSER_OPTIONS";

        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
        public ProxyInfo ProxyInfo { get; set; } = new ProxyInfo();
        [JsonIgnore] public bool HasTenantCode => !string.IsNullOrEmpty(TenantCode);
        [JsonIgnore] public string TenantCode => ConnectionInfo?.TenantCode;
        public bool TenantCodeHasRegistered { get; set; }

        public bool IsDebugMode { get; set; }
        public bool ShowError { get; set; }
        public bool ResetTenant { get; set; }
        public bool IgnoreUpdaterTenant { get; set; }
        /// <summary>The tenant resolver's base URL (--common-service).</summary>
        public string CommonServiceUrl { get; set; }
        public string BrowserProcesName { get; set; }

        public bool ChildProcess { get; set; }
        public string LaunchUrl { get; set; }
        public string HomeUrl { get; set; }
        public string CacheDir { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvora", "SecureBrowser Pro", "User Data");

        public OneGateUserInfo UserInfo { get; set; }
        public CertificateInfo CertificateInfo { get; set; }
        /// <summary>The SSB session the browser signs in again with.</summary>
        public string ApId { get; set; }
        public string EmployeeId { get; set; }
        public string RSAKey { get; set; }

        public int LoginProcessId { get; set; }
        public long LoginWindowHandle { get; set; }

        /// <summary>
        /// Reads the hand-over of the login program when there is one, else the command line:
        /// --debug, --show-error, --reset-tenant, --ignore-updater-tenant, --common-service URL,
        /// --browser EXE, --cache-dir DIR, and a URL (ssg+ allowed) to open.
        /// </summary>
        public static Options ParseAndLoad(string[] args)
        {
            var handOver = Environment.GetEnvironmentVariable(HandOverVariable);
            if (!string.IsNullOrEmpty(handOver))
            {
                Environment.SetEnvironmentVariable(HandOverVariable, null);
                var options = JsonConvert.DeserializeObject<Options>(handOver);
                options.ChildProcess = true;
                return options;
            }

            var result = new Options();
            for (var i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
                switch (args[i].ToLowerInvariant())
                {
                    case "--debug": result.IsDebugMode = true; break;
                    case "--show-error": result.ShowError = true; break;
                    case "--reset-tenant": result.ResetTenant = true; break;
                    case "--ignore-updater-tenant": result.IgnoreUpdaterTenant = true; break;
                    case "--common-service": result.CommonServiceUrl = Value(); break;
                    case "--browser": result.BrowserProcesName = Value(); break;
                    case "--cache-dir": result.CacheDir = Value(); break;
                    default:
                        var url = args[i].StartsWith("ssg+", StringComparison.OrdinalIgnoreCase) ? args[i].Substring(4) : args[i];
                        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                        {
                            throw new ArgumentException($"Unknown argument: {args[i]}");
                        }
                        result.LaunchUrl = url;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts exeName from the login program's folder with these options handed over.
        /// </summary>
        public Task<Process> RunBrowserProcess(string exeName)
        {
            return Task.Run(() =>
            {
                var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, exeName)) { UseShellExecute = false };
                startInfo.Environment[HandOverVariable] = JsonConvert.SerializeObject(this);
                if (!string.IsNullOrEmpty(LaunchUrl))
                {
                    startInfo.ArgumentList.Add(LaunchUrl);
                }
                return Process.Start(startInfo);
            });
        }

        /// <summary>Asks the login window (WM_SECURE_BROWSER_IS_DEFAULT_BROWSER).</summary>
        public bool SecureBrowserIsDefaultBrowser()
        {
            return NativeMethods.SendMessageTimeout((IntPtr)LoginWindowHandle, NativeMethods.WM_SECURE_BROWSER_IS_DEFAULT_BROWSER,
                IntPtr.Zero, IntPtr.Zero, NativeMethods.SMTO_ABORTIFHUNG, 1000, out var result) != IntPtr.Zero && result == 1;
        }

        public void LaunchDefaultBrowserSetting()
        {
            NativeMethods.PostMessage((IntPtr)LoginWindowHandle, NativeMethods.WM_LAUNCH_DEFAULT_BROWSER_SETTING, IntPtr.Zero, IntPtr.Zero);
        }

        public void AllowSetForegroundWindowToLoginProcess()
        {
            if (LoginProcessId != 0)
            {
                NativeMethods.AllowSetForegroundWindow(LoginProcessId);
            }
        }
    }
}
