/*
 * Process-wide holder of settings: storage folders, startup options, permission flags and proxy
 * credentials. GetInstance always returns the same object and the constructor is private, so every
 * reader sees the values any other part of the program wrote. Nothing here loads or checks the
 * values, so each one stays null, false or zero until something sets it.
 */
namespace VALDADEX
{
    /// <summary>
    /// アプリケーション全体の設定情報（プロセスで1つ）
    /// </summary>
    public class GrobalSettingInfo
    {
        /// <summary>
        /// Created when the type is initialized, before the first GetInstance call returns.
        /// </summary>
        private static readonly GrobalSettingInfo instance = new GrobalSettingInfo();

        public static GrobalSettingInfo GetInstance()
        {
            return instance;
        }

        private GrobalSettingInfo()
        {
        }

        // 保存先フォルダ
        public string AppFilePath { get; set; }
        public string LogDirPath { get; set; }
        public string TmpDirPath { get; set; }
        public string FaviconDirPath { get; set; }
        public string TouchIconDirPath { get; set; }
        public string DownloadDir { get; set; }
        /// <summary>WebView2 のプロファイルフォルダ（ProxyAuth.ssbp、Cookies.ssbp の保存先）</summary>
        public string Webview2DirPath { get; set; }

        // 起動時の設定
        public string LaunchUrl { get; set; }
        public int SsoDelayMsec { get; set; }
        public string DefaultUserAgent { get; set; }
        public bool MouseMiddleClickOpenActive { get; set; }
        public double BrowserZoomRatio { get; set; }
        public string AppVersion { get; set; }
        public bool DevToolEnabled { get; set; }
        /// <summary>
        /// The two collections start empty rather than null, so they can be added to or enumerated
        /// without a null check.
        /// </summary>
        public List<string> AdditionalBrowserArgList { get; set; } = new List<string>();
        public Dictionary<string, string> UaChangeList { get; set; } = new Dictionary<string, string>();

        // 権限
        public bool AllowSaveBrowsingData { get; set; }
        public bool AllowPrint { get; set; }
        public bool AllowPopupWindow { get; set; }
        public bool AllowEtcShceme { get; set; }
        public bool IsTraceMode { get; set; }

        // プロキシ（ProxyString はプロキシの "host:port"）
        public string ProxyString { get; set; }
        public string ProxyId { get; set; }
        public string ProxyPass { get; set; }
    }
}
