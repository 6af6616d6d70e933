/*
 * Small helpers shared by the login program and the browser: hex conversion, spotting a
 * certificate-rejection page and clearing WebView2's stored languages. Also the Windows proxy
 * credential prompt, an HttpClient set up for the proxy credentials, and the default-browser check
 * and settings launch. Most are independent static calls with no shared state. The default-browser
 * check reads the same ProgId that the browser registers for http and https.
 */
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace CsCore
{
    public static class Util
    {
        /// <summary>The ProgId the browser registers for http and https.</summary>
        public const string SecureBrowserProgId = "SecureBrowserHTML";
        public const string DefaultAppsSettingUri = "ms-settings:defaultapps";

        public static byte[] HexStringToByte(string hex)
        {
            // Accepts upper or lower case; throws FormatException on an odd length or a non-hex
            // character.
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Upper case with no separators, as X509Certificate2.Thumbprint.
        /// </summary>
        public static string ByteToHexString(byte[] b)
        {
            // Example: { 0x0A, 0xFF } gives "0AFF".
            return Convert.ToHexString(b);
        }

        /// <summary>
        /// True when the body is nginx's answer to a rejected client certificate.
        /// </summary>
        public static bool IsSslCerticateError(string body)
        {
            // A case-insensitive substring test; a null body is false.
            return body != null && body.Contains("The SSL certificate error", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Drops the languages WebView2 stored in its profile, so it follows the current UI language again.
        /// </summary>
        public static void ResetLanguageSettingsFromWebView2Preferences(Options options)
        {
            // The path is under CacheDir, which the WebView2 profile uses as its data folder.
            var path = Path.Combine(options.CacheDir, "EBWebView", "Default", "Preferences");
            if (!File.Exists(path))
            {
                return;
            }
            var preferences = JObject.Parse(File.ReadAllText(path));
            // Remove is false when there is no "intl" key, so the file is rewritten only when
            // something was dropped, and then as compact JSON.
            if (preferences.Remove("intl"))
            {
                File.WriteAllText(path, preferences.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        /// <summary>
        /// The Windows credential prompt for a proxy; null when it is cancelled.
        /// </summary>
        public static NetworkCredential? PromptProxyCredential(string proxyUri)
        {
            var info = new NativeMethods.CREDUI_INFO { pszCaptionText = proxyUri, pszMessageText = proxyUri };
            // cbSize must hold the struct size before the call, as the Win32 API requires.
            info.cbSize = Marshal.SizeOf(info);
            uint package = 0;
            bool save = false;
            const int CREDUIWIN_GENERIC = 0x1;
            // A nonzero result means the prompt was cancelled or failed; CREDUIWIN_GENERIC asks
            // for a plain user name and password.
            if (NativeMethods.CredUIPromptForWindowsCredentials(ref info, 0, ref package, IntPtr.Zero, 0,
                out var buffer, out var size, ref save, CREDUIWIN_GENERIC) != 0)
            {
                return null;
            }
            try
            {
                // Each buffer holds 256 characters; the lengths go in as capacities and come back
                // as the lengths used.
                int userLength = 256, domainLength = 256, passwordLength = 256;
                var user = new StringBuilder(userLength);
                var domain = new StringBuilder(domainLength);
                var password = new StringBuilder(passwordLength);
                if (!NativeMethods.CredUnPackAuthenticationBuffer(0, buffer, size, user, ref userLength, domain, ref domainLength, password, ref passwordLength))
                {
                    return null;
                }
                return new NetworkCredential(user.ToString(), password.ToString());
            }
            finally
            {
                // The prompt's buffer is freed on every path once the prompt succeeded, including
                // the unpack failure.
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        /// <summary>
        /// An HttpClient through the system proxy, with the proxy credentials when there are any.
        /// </summary>
        public static HttpClient CreateHttpClient(ProxyInfo proxyInfo)
        {
            // With UseCookies false, the handler keeps no cookie store, and any Cookie header set
            // on a request is sent as given.
            var handler = new HttpClientHandler { UseCookies = false };
            if (proxyInfo != null && !proxyInfo.Empty)
            {
                // DefaultProxyCredentials apply to the default system proxy the handler uses.
                handler.DefaultProxyCredentials = new NetworkCredential(proxyInfo.UserName, proxyInfo.Password);
            }
            return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        }

        public static bool SecureBrowserIsDefaultBrowser()
        {
            foreach (var scheme in new[] { "http", "https" })
            {
                using var key = Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\{scheme}\UserChoice");
                // Both http and https must carry the ProgId; a missing key reads as null and
                // returns false.
                if (key?.GetValue("ProgId") as string != SecureBrowserProgId)
                {
                    return false;
                }
            }
            return true;
        }

        public static void LaunchDefaultBrowserSetting()
        {
            // Shell execute is needed to open the ms-settings URI; the returned Process, possibly
            // null, is disposed at once.
            using (Process.Start(new ProcessStartInfo(DefaultAppsSettingUri) { UseShellExecute = true })) { }
        }
    }
}
