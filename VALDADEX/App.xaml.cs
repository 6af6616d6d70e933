/*
 * Starts a Prism/Unity WPF application that runs as a single instance. The constructor clears the
 * compatibility-layer variable, tries to take a named mutex and sets default font styles. Startup
 * then either forwards the arguments to the running instance or, in the child process, configures
 * logging, checks for the WebView2 runtime, creates per-user folders and loads registry overrides
 * into the shared GrobalSettingInfo singleton. It ends by starting a named-pipe server, whose
 * handler answers hooked file-dialog requests by showing FileBrowseWindow on the UI thread. Exit
 * saves settings and releases the mutex, and AppContainerBase gives hosted views virtual members
 * that do nothing by default.
 */
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.Json;

using CsCore;

using Microsoft.Web.WebView2.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;

using VALDADEX.Resources;
using VALDADEX.Views;

using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using File = System.IO.File;

namespace VALDADEX
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Ownership comes from the constructor's WaitOne; startup paths that abort close it and
        /// set it to null so that the Exit handler returns early.
        /// </summary>
        private static Mutex? _mutex;                                                        // アプリケーション多重起動防止用Mutex

        /// <summary>
        /// Set only in the constructor when the mutex is already held by another process, and read
        /// first in Startup to turn this process into a forwarder.
        /// </summary>
        private bool m_AlreadyRun;                                                                // 二重起動チェック用フラグ
        /// <summary>
        /// Assigned in Startup from GrobalSettingInfo.GetInstance(), so it is null until then and
        /// DeleteLog relies on it being set.
        /// </summary>
        GrobalSettingInfo GrobalInfo;

        public const string SSB2_PIPE = "SSB2Pipe-08B18B2C-26CC-4F8F-8D6A-4B1C3FCC4DD0"; // SSB2起動時に渡されたURI受信用

        /// <summary>
        /// Created at the end of Startup and kept static so the server lives for the whole process;
        /// its callback routes every message through ServiceEventReceived.
        /// </summary>
        private static CsCore.NamedPipeServer _PipeServer;
        /// <summary>
        /// Holds the most recent dialog built by HookIFileOpenDialogShow; the same instance is also
        /// published to AppManager while the dialog is open.
        /// </summary>
        private static FileBrowseWindow? FileSelectWindow;

        /// <summary>
        /// Resolving through the container lets Unity supply MainWindow's constructor dependencies
        /// instead of constructing it directly.
        /// </summary>
        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// The base call runs first so the container and shell already exist before the region
        /// manager is resolved from them.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // AppManagerにユーザ切り替えイベント関連の通知確認用にOnInitializeしてRegionManagerを渡しておく
            AppManager.Instance.AppRegionManager = Container.Resolve<IRegionManager>();
        }

        /// <summary>
        /// The shared logger's directory and file are only set partway through Startup, which is
        /// why messages raised earlier are buffered in _compatLayerLogs.
        /// </summary>
        Logger logger = Logger.Instance;

        /// <summary>
        /// 起動時のログ（Logger 初期化後に出力する）。
        /// </summary>
        private readonly List<string> _compatLayerLogs = new();

        /// <summary>
        /// Runs before Startup and before logging is configured. Besides the mutex test, it must
        /// also register the style overrides exactly once per process, because OverrideMetadata
        /// throws if called twice for the same type.
        /// </summary>
        public App()
        {
            try
            {
                // 管理者権限で実行された場合に残る互換モード指定を実行前に除去する。
                // 環境変数経由の互換モード指定に依存すると外部ポリシー次第で
                // アプリケーション起動に失敗するため、起動処理の先頭でクリアする。
                if (Environment.GetEnvironmentVariable("__COMPAT_LAYER") is not null)
                {
                    // Setting the variable to null deletes it from this process's environment, so
                    // processes started later, such as SandBoxMain.exe, no longer inherit it.
                    Environment.SetEnvironmentVariable("__COMPAT_LAYER", null);
                    _compatLayerLogs.Add("[INFO] __COMPAT_LAYER removed.");
                }
            }
            catch (Exception e)
            {
                // The "[ERROR]" prefix makes Startup replay this entry through WriteErrorLog once
                // the logger is ready.
                _compatLayerLogs.Add("[ERROR] __COMPAT_LAYER: " + e.Message);
            }

            // 既に起動済みかチェック
            _mutex = new Mutex(false, "SecureBrowser2-{363464F6-E52C-4A12-97AD-07199FF9F10A}");
            // A timeout of 0 tests the mutex without blocking. Because the mutex is created with
            // initialOwner false, this process owns it only when WaitOne returns true, and that
            // ownership must later be released on the same thread in the Exit handler.
            if (!_mutex.WaitOne(0, false))
            {
                m_AlreadyRun = true;
            }
            // Overriding the default of the Style property gives Window instances a default style
            // with Meiryo UI at size 12, unless a style is set explicitly.
            FontFamily fontFamily = new FontFamily("Meiryo UI");
            var windowstyle = new Style(typeof(Window));
            windowstyle.Setters.Add(new Setter(Control.FontFamilyProperty, fontFamily));
            windowstyle.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));
            FrameworkElement.StyleProperty.OverrideMetadata(
                typeof(Window),
                new FrameworkPropertyMetadata(windowstyle));

            // Control gets its own override because a Window-only style does not reach the
            // controls inside it.
            var style = new Style(typeof(Control));
            style.Setters.Add(new Setter(Control.FontFamilyProperty, fontFamily));
            style.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));
            FrameworkElement.StyleProperty.OverrideMetadata(
                typeof(Control),
                new FrameworkPropertyMetadata(style));

            // TextBlock derives from FrameworkElement rather than Control, so it needs a separate
            // override to get the same font.
            var blockstyle = new Style(typeof(System.Windows.Controls.TextBlock));
            blockstyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.FontFamilyProperty, fontFamily));
            blockstyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.FontSizeProperty, 12.0));
            FrameworkElement.StyleProperty.OverrideMetadata(
                typeof(System.Windows.Controls.TextBlock),
                new FrameworkPropertyMetadata(blockstyle));
        }

        /// <summary>
        /// The null check skips saving settings and releasing for processes whose Startup already
        /// closed the mutex, such as a second instance or a missing runtime, since releasing a
        /// mutex that is not owned throws.
        /// </summary>
        private void PrismApplication_Exit(object sender, ExitEventArgs e)
        {
            if (_mutex == null)
            {
                return;
            }

            // Copies the search engine and the default zoom from AppManager into user settings;
            // nothing is persisted until Save is called on the next lines.
            VALDADEX.Properties.Settings.Default.SerrchEngine =(int)AppManager.Instance.SerachEngine;            
            VALDADEX.Properties.Settings.Default.BrowserZoomRatio = AppManager.Instance.BrowserDefaultZoomRatio;
            VALDADEX.Properties.Settings.Default.Save();
            AppManager.Instance.StopNpss();
            AppManager.Instance.AppOption.AllowSetForegroundWindowToLoginProcess();

            logger.WriteInfoLog("Exit Talvora SecureBrowser for WELRITRA.");
            // This releases the ownership taken by the constructor's WaitOne. Close and the null
            // assignment then make any later call to this handler return at the top.
            _mutex.ReleaseMutex();
            _mutex.Close();
            _mutex = null;
        }

        /// <summary>
        /// The order matters here: the options must be parsed before the child-process test, the
        /// logger must be configured before buffered logs are replayed, and GrobalInfo paths must
        /// be filled in before any folders are created or the pipe server starts.
        /// </summary>
        private void PrismApplication_Startup(object sender, StartupEventArgs e)
        {
            // A second instance hands its arguments to the running instance and activates it. It
            // then closes its mutex without owning it and sets it to null, so Exit neither saves
            // settings nor calls ReleaseMutex.
            if (m_AlreadyRun)
            {
                // 二重起動の場合は起動を拒否
                BrowserProcessUtil.SendUrl(e.Args);
                BrowserProcessUtil.Activate();
                _mutex.Close();
                _mutex = null;
                Shutdown();
                return;
            }

            // Registering the code-pages provider makes legacy Windows code-page encodings
            // available under .NET, and this must happen before any code looks them up by name.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            AppManager.Instance.AppOption = Options.ParseAndLoad(e.Args);
            // Only a process started with the child-process option continues past this point. Any
            // other process launches SandBoxMain.exe and shuts down without creating any folders
            // or the pipe server.
            if (AppManager.Instance.AppOption.ChildProcess == false)
            {
                Process.Start("SandBoxMain.exe");
                Application.Current.Shutdown();
                return;
            }

            // This is the same singleton that AppContainerBase and HookIFileSaveDialogShow read,
            // so the values filled in below are visible to them.
            GrobalInfo = GrobalSettingInfo.GetInstance();
            // プロキシ認証の判定に使う "host:port"（ログインプロセスから引き継いだプロキシ）
            if (Uri.TryCreate(AppManager.Instance.AppOption.ProxyInfo?.Uri, UriKind.Absolute, out var proxyUri))
            {
                GrobalInfo.ProxyString = proxyUri.Authority;
            }

            // アプリケーションデータフォルダの取得
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // アプリケーション固有のデータを保存するためのパス
            GrobalInfo.AppFilePath = System.IO.Path.Combine(appPath, "Talvora SecureBrowser Pro", Environment.UserName + "." + Environment.UserDomainName);
            // userPath is the shared parent folder, while AppFilePath is a per-user child named
            // "user.domain", for example "user1.DOMAIN", so each account gets its own data folder.
            string userPath = System.IO.Path.Combine(appPath, "Talvora SecureBrowser Pro");
            System.Diagnostics.Debug.WriteLine("AppFilePath:{0}", GrobalInfo.AppFilePath);
            // Because AppFilePath is already rooted, Path.Combine discards appPath, and the result
            // is AppFilePath joined with the configured log folder name.
            GrobalInfo.LogDirPath = System.IO.Path.Combine(appPath, GrobalInfo.AppFilePath, VALDADEX.Properties.Settings.Default.LogDir);
            Logger.logDir = GrobalInfo.LogDirPath;
            Logger.logFile = VALDADEX.Properties.Settings.Default.LogFileName;
            Logger.maxLogAge = 60;
            Logger.queueSize = 1; // 1行ずつ出力する
            logger.WriteInfoLog("Start Talvora SecureBrowser for WELRITRA.");

            // 起動処理の先頭で除去した互換モード修正（__COMPAT_LAYER）のログを
            // Logger 初期化後に出力する。
            foreach (var log in _compatLayerLogs)
            {
                // Each buffered entry is routed by its prefix; an entry that starts with neither
                // "[INFO]" nor "[WARN]" goes to the error log.
                if (log.StartsWith("[INFO]")) logger.WriteInfoLog(log);
                else if (log.StartsWith("[WARN]")) logger.WriteWarnLog(log);
                else logger.WriteErrorLog(log);
            }
            // Clearing the buffer keeps the entries from being written a second time.
            _compatLayerLogs.Clear();

            try
            {
                // The administrator check is only logged and does not affect the rest of startup;
                // any failure is logged and ignored.
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal prn = new WindowsPrincipal(identity);
                prn.IsInRole(WindowsBuiltInRole.Administrator);
                logger.WriteInfoLog("IsRunAdmin:" + prn.IsInRole(WindowsBuiltInRole.Administrator).ToString());
            }
            catch (Exception ee)
            {
                logger.WriteErrorLog(ee.Message);
                logger.WriteErrorLog(ee.StackTrace);
            }
         
                // Runs after the start message is written; when StoreLogDays is 0 or less,
                // DeleteLog turns logging off and removes the log folder, including that message.
                DeleteLog();
                logger.WriteInfoLog("Log Delete done.");
           

            // On a 64-bit OS the machine-wide key is read from the WOW6432Node view, while the
            // per-user key below always uses the plain path.
            string subKey = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            if (!Environment.Is64BitOperatingSystem)
            {
                subKey = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            }
            // WebView2ランタイムのインストールチェック
            try
            {
                // Both the per-user and the machine-wide keys are opened for reading. Startup
                // aborts only when neither key exists or the chosen key has an empty "pv" value,
                // and an exception while reading is just logged, so startup then carries on.
                using (Microsoft.Win32.RegistryKey? Hklm = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                   @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                {
                    using (Microsoft.Win32.RegistryKey? LmHklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        subKey,
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                    {
                        if (Hklm == null && LmHklm == null)
                        {
                            MessageBox.Show(MessageResource.msgRuntimeNotFound, VALDADEX.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                            // Setting the mutex to null makes the Exit handler that Shutdown
                            // raises return before it saves settings or releases the mutex.
                            _mutex.Close();
                            _mutex = null;
                            Shutdown();
                            return;
                        }
                        else
                        {
                            // The machine-wide key takes precedence: when it exists, its "pv"
                            // decides the outcome and the per-user key is never read.
                            if (LmHklm != null)
                            {
                                if (string.IsNullOrEmpty(LmHklm.GetValue("pv") as string))
                                {
                                    MessageBox.Show(MessageResource.msgRuntimeNotFound, VALDADEX.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    _mutex.Close();
                                    _mutex = null;
                                    Shutdown();
                                    return;
                                }
                            }
                            else if (Hklm != null)
                            {
                                if (string.IsNullOrEmpty(Hklm.GetValue("pv") as string))
                                {
                                    MessageBox.Show(MessageResource.msgRuntimeNotFound, VALDADEX.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    _mutex.Close();
                                    _mutex = null;
                                    Shutdown();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                logger.WriteErrorLog(ee.Message);
                logger.WriteErrorLog(ee.StackTrace);
            }

            logger.WriteInfoLog("Check Webview2Runtime OK.");

            // This sets the protocols for connections made through ServicePointManager-based
            // networking; it has no effect on the WebView2 engine's own connections.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

            try
            {
                // アプリケーション固有のデータを保存するためのパスが存在するかどうか確認し、存在しない場合は作成する
                if (!System.IO.Directory.Exists(userPath))
                {
                    // The permission rule is added only when the folder is first created. It gives
                    // the Everyone SID read/execute plus create-folder rights on this folder alone
                    // (no inheritance), so each user can create their own subfolder. SetAccessRule
                    // replaces any existing allow rules for that SID.
                    System.IO.Directory.CreateDirectory(userPath);
                    // 書き込み権限を追加（各ユーザーが自分のフォルダーを作れるだけで、下位には継承しない）
                    FileSystemAccessRule pathRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        FileSystemRights.ReadAndExecute | FileSystemRights.CreateDirectories,
                        InheritanceFlags.None,
                        PropagationFlags.None,
                        AccessControlType.Allow);
                    DirectoryInfo pInfo = new DirectoryInfo(userPath);
                    DirectorySecurity pSecurity = pInfo.GetAccessControl();
                    pSecurity.SetAccessRule(pathRule);
                    pInfo.SetAccessControl(pSecurity);
                }

                if (!System.IO.Directory.Exists(GrobalInfo.AppFilePath))
                {
                    // The per-user folder gives the current user full control, and
                    // ContainerInherit plus ObjectInherit pass that right on to every subfolder
                    // and file created inside it.
                    System.IO.Directory.CreateDirectory(GrobalInfo.AppFilePath);
                    // 書き込み権限を追加（このユーザーにのみ）
                    FileSystemAccessRule accessRule = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User,
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow);
                    DirectoryInfo info = new DirectoryInfo(GrobalInfo.AppFilePath);
                    DirectorySecurity security = info.GetAccessControl();
                    security.SetAccessRule(accessRule);
                    info.SetAccessControl(security);
                }
                // Tempフォルダーが存在するかどうか確認し、存在しない場合は作成する
                var tmpPath = System.IO.Path.Combine(GrobalInfo.AppFilePath, VALDADEX.Properties.Settings.Default.TmpDir);
                if (!System.IO.Directory.Exists(tmpPath))
                {
                    System.IO.Directory.CreateDirectory(tmpPath);
                }
                // Each GrobalInfo path is assigned only after its folder is known to exist, so
                // later code can write to these paths without checking them first.
                GrobalInfo.TmpDirPath = tmpPath;
                var faviconPath = System.IO.Path.Combine(GrobalInfo.AppFilePath, VALDADEX.Properties.Settings.Default.FaviconDir);
                if (!System.IO.Directory.Exists(faviconPath))
                {
                    System.IO.Directory.CreateDirectory(faviconPath);
                }
                GrobalInfo.FaviconDirPath = faviconPath;
                var touchIconPath = System.IO.Path.Combine(GrobalInfo.AppFilePath, VALDADEX.Properties.Settings.Default.TouchIconDir);
                if (!System.IO.Directory.Exists(touchIconPath))
                {
                    System.IO.Directory.CreateDirectory(touchIconPath);
                }
                GrobalInfo.TouchIconDirPath = touchIconPath;
                var downloadPath = System.IO.Path.Combine(GrobalInfo.AppFilePath, VALDADEX.Properties.Settings.Default.DownloadDir);
                if (!System.IO.Directory.Exists(downloadPath))
                {
                    System.IO.Directory.CreateDirectory(downloadPath);
                }
                GrobalInfo.DownloadDir = downloadPath;
                // The WebView2 profile lives under LocalApplicationData rather than the shared
                // folder, and it is built by string concatenation with fixed backslashes.
                var dirbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Talvora\\SecureBrowser Pro\\User Data\\EBWebView\\Default";
                GrobalInfo.Webview2DirPath = dirbPath;
                if (!System.IO.Directory.Exists(dirbPath))
                {
                    System.IO.Directory.CreateDirectory(dirbPath);
                }
                // Preferencesファイルが存在しない場合はデフォルト作成
                var staPath = System.IO.Path.Combine(dirbPath, "Preferences");
                // The default Preferences file is written only when none exists, so a profile that
                // already exists is never overwritten; its JSON turns custom protocol handlers off
                // with empty handler lists.
                if (!System.IO.File.Exists(staPath))
                {
                    using (System.IO.StreamWriter stream = new System.IO.StreamWriter(staPath, false, System.Text.Encoding.Default))
                    {
                        stream.WriteLine("{ \"custom_handlers\": { \"enabled\": false, \"ignored_protocol_handlers\": [], \"registered_protocol_handlers\": [] } }");
                    }
                }
            }
            catch (Exception ee)
            {
                logger.WriteErrorLog(ee.Message);
                logger.WriteErrorLog(ee.StackTrace);
                MessageBox.Show(ee.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Any failure while creating folders is fatal: it is logged, shown to the user,
                // and the process then ends at once with exit code 0, without running the rest of
                // Startup.
                System.Environment.Exit(0);
            }

            logger.WriteInfoLog("Directory setting done.");

            if (e.Args != null && e.Args.Length > 0)
            {
                // jsonファイル(URL)で起動される場合
                string fileHead = e.Args[0].Replace("ssg+", "");
                if (!string.IsNullOrEmpty(fileHead))
                {
                    if (fileHead.ToLower().StartsWith("http://") || fileHead.ToLower().StartsWith("https://"))
                    {
                        GrobalInfo.LaunchUrl = fileHead;
                    }
                }
                logger.WriteInfoLog("Argument:{0}", string.Join(",", e.Args));
            }

            // These values come straight from user settings and are not overridden by the registry
            // reads below.
            GrobalInfo.SsoDelayMsec = VALDADEX.Properties.Settings.Default.SsoDelayMsec;
            GrobalInfo.DefaultUserAgent = VALDADEX.Properties.Settings.Default.PreUserAgent;
            GrobalInfo.MouseMiddleClickOpenActive = VALDADEX.Properties.Settings.Default.MouseMiddleClickOpenActive;
            GrobalInfo.BrowserZoomRatio = VALDADEX.Properties.Settings.Default.BrowserZoomRatio;
            logger.WriteInfoLog("App setting done.");

            // インストールされているバージョンをレジストリからとる
            Version? curVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // The assembly version is the fallback and stays in place if the registry key is
            // missing or cannot be read.
            GrobalInfo.AppVersion = curVersion.ToString();
            try
            {
                string subKey2 = @"Software\WOW6432Node\Talvora Systems K.K.\WrappingBox";
                if (!Environment.Is64BitOperatingSystem)
                {
                    subKey2 = @"Software\Talvora Systems K.K.\WrappingBox";
                }

                using (Microsoft.Win32.RegistryKey? Hklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                   subKey2,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
                {
                    // レジストリが存在していない場合は設定を使用する
                    if (Hklm != null)
                    {
                        // If FullVersion is missing, ToString throws; the outer catch logs that
                        // exception, the assembly version is kept and the DevTools, argument and
                        // UA values are not read.
                        object FullVersion = Hklm.GetValue("FullVersion");
                        GrobalInfo.AppVersion = FullVersion.ToString();
                        logger.WriteInfoLog("get version from Registry.[{0}]", GrobalInfo.AppVersion);
                        try
                        {
                            object EnableDebug = Hklm.GetValue("EnableDevTools");
                            if (EnableDebug != null)
                            {
                                // The unboxing cast only works for a DWORD value, which comes back
                                // as int; any other type throws and is logged here. Any value
                                // other than 1 leaves DevToolEnabled unchanged.
                                if ((int)EnableDebug == 1)
                                {
                                    logger.WriteInfoLog("DevToolEnabled:True");
                                    GrobalInfo.DevToolEnabled = true;
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            logger.WriteErrorLog(ee.Message);
                            logger.WriteErrorLog(ee.StackTrace);
                        }
                        try
                        {
                            object AdditionalArguments = Hklm.GetValue(@"AdditionalArguments");
                            string argText = AdditionalArguments as string;
                            if (argText != null)
                            {
                                // The value is split on single spaces, so two spaces in a row
                                // produce an empty entry, and a quoted argument that contains
                                // spaces is broken into pieces.
                                string[] additional = argText.Split(' ');
                                GrobalInfo.AdditionalBrowserArgList = additional.ToList();
                                logger.WriteInfoLog("AdditionalArguments:{0}", argText);
                            }
                        }
                        catch (Exception ee)
                        {
                            logger.WriteErrorLog(ee.Message);
                            logger.WriteErrorLog(ee.StackTrace);
                        }

                        // ユーザーエージェント変更処理
                        try
                        {
                            // A multi-string value is read as string[] and taken as pairs, each
                            // one a key followed by its user agent. For example,
                            // {"a","UA1","b","UA2","c"} adds a→UA1 and b→UA2, and the unpaired "c"
                            // is dropped by the i + 1 check.
                            string[] arr = Hklm.GetValue(@"ModifyUA") as string[];
                            if (arr != null && arr.Length >= 2)
                            {
                                for (int i = 0; i < arr.Length; i += 2)
                                {
                                    if (i + 1 >= arr.Length)
                                    {
                                        break;
                                    }
                                    // A single item that is over 256 characters clears the whole
                                    // list, including pairs that were already added, and stops
                                    // reading, so the result is either fully valid or empty.
                                    if (arr[i].Length > 256 || arr[i + 1].Length > 256)
                                    {
                                        GrobalInfo.UaChangeList.Clear();
                                        break;
                                    }
                                    // The agent must be one or more printable ASCII characters or
                                    // tabs, so an empty string also fails and clears the list.
                                    if (System.Text.RegularExpressions.Regex.IsMatch(arr[i + 1], @"^[\x20-\x7e\t]+$") == false)
                                    {
                                        GrobalInfo.UaChangeList.Clear();
                                        break;
                                    }
                                    // When a key repeats, the first pair is kept and the later one
                                    // is only logged as a warning.
                                    if (!GrobalInfo.UaChangeList.ContainsKey(arr[i]))
                                        GrobalInfo.UaChangeList.Add(arr[i], arr[i + 1]);
                                    else { logger.WriteWarnLog("duplicate URL.[{0}]", arr[i]); }
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            // The list is cleared before the exception is rethrown to the outer
                            // catch, which logs it. The Close call is then skipped, but the using
                            // block still disposes the key.
                            GrobalInfo.UaChangeList.Clear();
                            throw ee;
                        }
                        Hklm.Close();
                    }
                }
            }
            catch (Exception ee)
            {
                logger.WriteErrorLog(ee.Message);
                logger.WriteErrorLog(ee.StackTrace);
            }
            logger.WriteInfoLog("UserAgent setting done.");

            logger.WriteInfoLog("Default UA:{0}", GrobalInfo.DefaultUserAgent);
            logger.WriteInfoLog("AppFilePath:{0}", GrobalInfo.AppFilePath);

            // The pipe exchanges UTF-16 little-endian text without a byte-order mark, and the
            // callback's return value is the reply to each message.
            _PipeServer = new CsCore.NamedPipeServer("SecureBrowserPro-64B368B1-51C7-40FC-BEAF-01422B0D391B",
                 new UnicodeEncoding(false, false),
                 message =>
                 {
                     return ServiceEventReceived(message);
                 });
            // Start runs on a thread-pool thread, so Startup returns without waiting for the
            // server.
            Task.Run(() => _PipeServer.Start()).ConfigureAwait(false);
        }

        /// <summary>
        /// ログファイルの削除の実行
        /// </summary>
        private void DeleteLog()
        {
            // When StoreLogDays is 0 or less, logging is switched off and the whole log folder is
            // deleted. Otherwise only the subfolders whose names are dates in yyyyMMdd form and
            // old enough are removed; files at the top level and folders with other names are left
            // alone.
            int DeleteDays = VALDADEX.Properties.Settings.Default.StoreLogDays;
            // 保管日数無指定はログ出力をしない
            if (DeleteDays <= 0)
            {
                Logger.isOutLog = false;
                SysUtil.DeleteDirectory(GrobalInfo.LogDirPath);
                return;
            }

            // 保管日数有指定は日付をチェックして削除
            if (!string.IsNullOrEmpty(GrobalInfo.LogDirPath))
            {
                if (System.IO.Directory.Exists(GrobalInfo.LogDirPath))
                {
                    // With StoreLogDays 7, the cutoff is today's date minus 7 days: the folder for
                    // that day gives a difference of 0 and is deleted, while one from 6 days ago
                    // is kept.
                    DateTime deleteDate = DateTime.Now.Date.AddDays((-1) * DeleteDays);
                    string[] filePaths = System.IO.Directory.GetDirectories(GrobalInfo.LogDirPath);
                    foreach (string filePath in filePaths)
                    {
                        DateTime dir_adate = DateTime.Now;
                        if (DateTime.TryParseExact(System.IO.Path.GetFileName(filePath), "yyyyMMdd", null, DateTimeStyles.None, out dir_adate))
                        {
                            if (((dir_adate.Date - deleteDate).TotalMilliseconds <= 0))
                            {
                                try
                                {
                                    // Each folder is deleted recursively; a failure is ignored so
                                    // that one folder that cannot be deleted does not stop the
                                    // others.
                                    System.IO.Directory.Delete(filePath, true);
                                }
                                catch
                                {
                                    // ログ出力が集中して削除できないことが多いため、出力をそのまま継続させる
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// RegisterForNavigation&lt;T&gt;() registers each view under its class name, so navigation
        /// requests must use names such as "FileListControl".
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // ディレクトリ一覧ビュー登録
            containerRegistry.RegisterForNavigation<FileListControl>();
            // 通信サービスステータスビュー登録
            containerRegistry.RegisterForNavigation<ConnectStatusControl>();
            // 検索エンジンビュー登録
            containerRegistry.RegisterForNavigation<SearchEngineControl>();
            // デフォルトブラウザ設定要求ビュー登録
            containerRegistry.RegisterForNavigation<DefaultBrowserSetControl>();
            // バージョン情報ビュー登録
            containerRegistry.RegisterForNavigation<AboutControl>();
        }

        /// <summary>
        /// Each of the three messages must match exactly, ignoring case, to be handled; any other
        /// message gets "PassThru" as its reply.
        /// </summary>
        private static string ServiceEventReceived(string message)
        {
            System.Diagnostics.Debug.WriteLine("Hook come:{0}",message);
            
            if (string.Equals(message, "HookIFileOpenDialog::Show(SingleSelect)", StringComparison.OrdinalIgnoreCase))
            {
                return HookIFileOpenDialogShow(false);
            }
            else if (string.Equals(message, "HookIFileOpenDialog::Show(MultiSelect)", StringComparison.OrdinalIgnoreCase))
            {
                return HookIFileOpenDialogShow(true);
            }
            else if (string.Equals(message, "HookIFileSaveDialog::Show", StringComparison.OrdinalIgnoreCase))
            {
                return HookIFileSaveDialogShow();
            }

            return "PassThru";
        }

        /// <summary>
        /// This must be called off the UI thread: it queues the dialog at Send priority with
        /// BeginInvoke and then polls every 10 ms, so on the UI thread the queued action could
        /// never run.
        /// </summary>
        private static string HookIFileOpenDialogShow(bool multiSelect)
        {
            System.Diagnostics.Debug.WriteLine("HookIFileOpenDialogShow");
            bool completed = false;
            System.Diagnostics.Debug.WriteLine("transport Dlg START");
            string selItemPath = "";
            System.Collections.IList list = null;
            // 表示と選択の処理をまとめてUIスレッドで実行
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                Window parentWindow = AppManager.Instance.GetActiveWindow();
                FileSelectWindow = new VALDADEX.Views.FileBrowseWindow(true);
                FileSelectWindow.IsMultiSelect = multiSelect;
                if (parentWindow != null)
                {
                    FileSelectWindow.Owner = parentWindow;
                    FileSelectWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                AppManager.Instance.FileSelectWindow = FileSelectWindow;
                // The shared selection is cleared before the modal dialog opens, so a choice from
                // an earlier dialog cannot be mistaken for this one; the result is read back after
                // ShowDialog returns.
                AppManager.Instance.SelectedFileList = null;
                FileSelectWindow.ShowDialog();
                if (AppManager.Instance.SelectedFileList != null && AppManager.Instance.SelectedFileList.Count > 0)
                {
                    selItemPath = AppManager.Instance.SelectedFileList[0].FilePath;
                    list = AppManager.Instance.SelectedFileList;
                }
                completed = true;
            }));

            while (!completed)
            {
                System.Threading.Thread.Sleep(10);
            }
            
            // No selection, or an empty first path, counts as cancellation, and the shared list is
            // reset so it does not carry over to the next request.
            if (AppManager.Instance.SelectedFileList == null || string.IsNullOrEmpty(selItemPath))
            {
                AppManager.Instance.SelectedFileList = null;
                return "Cancel";
            }
            else
            {
                if (multiSelect)
                {
                    if(list == null)
                    {
                        return "Cancel";
                    }
                    // One item is returned as its full path, as in single-select mode, even if
                    // that item is a directory.
                    if (list.Count == 1)
                    {
                        return selItemPath;
                    }
                    else
                    {
                        // For several items, the first file's directory comes first, followed by
                        // "?" and each file name; for example, C:\d\a.txt and C:\d\b.txt give
                        // "C:\d?a.txt?b.txt". Directories and items of other types are skipped, so
                        // a selection made up only of directories returns an empty string.
                        StringBuilder result = new StringBuilder();
                        for (int i = 0; i < list.Count; i++)
                        {
                            FileDirectoryViewModel item = list[i] as FileDirectoryViewModel;
                            if (item != null && !item.IsDirectory)
                            {
                                if (result.Length == 0)
                                {
                                    result.Append(System.IO.Path.GetDirectoryName(item.FilePath) );
                                }
                                result.Append("?");
                                result.Append(System.IO.Path.GetFileName(item.FilePath));
                            }
                        }
                        return result.ToString();
                    }
                }
                else
                {
                    return selItemPath;
                }
            }
        }

        /// <summary>
        /// No dialog is shown: the save request is always answered with the download folder that
        /// Startup created.
        /// </summary>
        private static string HookIFileSaveDialogShow()
        {
            // デフォルトのダウンロードディレクトリを返す
            return GrobalSettingInfo.GetInstance().DownloadDir;
        }
    }

    /// <summary>
    /// Base class for hosted views. The constructor sets the starting state, and the virtual
    /// navigation members do nothing, so callers can invoke them on any container whether or not a
    /// subclass overrides them.
    /// </summary>
    public class AppContainerBase: UserControl
    {
        public string Uid { get; set; }
        public System.Windows.Window ParentWindow { get; set; }
        public AppType AppTye { get; set; }
        /// <summary>
        /// WebView2のBackがアクティブかどうか
        /// </summary>
        public virtual bool CanBack { get; set; }
        /// <summary>
        /// WebView2のForwardがアクティブかどうか
        /// </summary>
        public virtual bool CanForward { get; set; }
        /// <summary>
        /// 強制停止ボタンがアクティブかどうか
        /// </summary>
        public bool CanStop { get; set; }
        /// <summary>
        /// アプリが運営するサイトかどうかの判定(null-運営ではない,true-信頼できるサイト,false-証明書の検査でエラー)
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public virtual bool? IsTrustSite { get; set; }
        /// <summary>
        /// 証明書エラー表示用のフラグ
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsSecure { get; set; }
        /// <summary>
        /// 証明書の確認用文字列
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string CertInfoSiteName { get; set; }
        /// <summary>
        /// 証明書の発行元証明確認用文字列
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string CertInfoIssureName { get; set; }

        /// <summary>
        /// ブックマークチェック直前のURLを格納する
        /// </summary>
        public string BackupUrlText { get; set; }

        /// <summary>
        /// 生成時にアクティブにするかどうか(非アクティブではatuhenticateの切り替え制御の際に効果的)
        /// </summary>
        public bool IsCreateNonActive { get; set; }

        /// <summary>
        /// 閉じるボタン押下時のリソース開放の前準備
        /// </summary>
        public bool PrepareClosing { get; set; }

        public AppContainerBase()
        {
            // A fresh GUID string per instance gives each container a distinct Uid.
            Uid = System.Guid.NewGuid().ToString();
            this.ParentWindow = null;
            AppTye = AppType.APP_BLANK;
            this.CanBack = false;
            this.CanForward = false;
            this.CanStop = false;
            // The DefaultValue attributes above are metadata only and set nothing; these
            // assignments are what actually give the properties their initial values.
            this.IsTrustSite = null;
            this.IsSecure = false;
            CertInfoSiteName = "";
            CertInfoIssureName = "";
            BackupUrlText = "";
            IsCreateNonActive = false;
        }

        ~AppContainerBase()
        {
            ParentWindow = null;
        }

        /// <summary>
        /// The navigation and input hooks below are empty so that subclasses override only the ones
        /// they support.
        /// </summary>
        public virtual void GoBack()
        {
        }
        public virtual void GoForward()
        {
        }
        public virtual void GoRefresh()
        {
        }
        public virtual void GoStop()
        {
        }
        public virtual void XButton1Click()
        {
        }
        public virtual void XButton2Click()
        {
        }
        public virtual void SetFocus()
        {
        }
        public virtual void CloseApp(bool isDipose=true)
        {

        }
        public virtual void NavigateUrl(string url)
        {
        }
        public virtual void NavigateUrlDirect(string url)
        {
        }
        /// <summary>
        /// Containers that do not override this report an empty location.
        /// </summary>
        public virtual string GetLocationUrl()
        {
            return "";
        }

        /// <summary>
        /// アプリケーション全体の設定情報を管理しているシングルトン
        /// </summary>
        protected GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

    }
}
