/*
 * Hosts a WebView2 browser as one tab page in the app's container framework and turns browser
 * activity into messages published through AppManager.Instance.Messaging. Construction starts the
 * async Initialize, which builds the environment, enables the DevTools Security domain and injects
 * a mousedown script. The InitializationCompleted handler wires the CoreWebView2 events and, once
 * per process, restores or clears the saved proxy credentials and cookies. Readiness needs two
 * flags, one set by each of those two paths, and methods that navigate poll WaitInitialized before
 * touching CoreWebView2. Proxy authentication state is static and so shared by every tab. Find and
 * zoom shortcuts are sent as synthesized Ctrl key presses to the Chromium child window found
 * during initialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CsCore;
using Microsoft.Web.WebView2.Core;
using VALDADEX.Event;
using VALDADEX.Resources;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using WebBrowserReadyState = System.Windows.Forms.WebBrowserReadyState;
using WebBrowserEncryptionLevel = System.Windows.Forms.WebBrowserEncryptionLevel;

namespace VALDADEX
{
    public partial class BrowserControl : AppContainerBase
    {
        #region Win32 API

        /// <summary>
        /// Mirrors the Win32 INPUT record passed to SendInput. Type says which union member is
        /// valid, and Marshal.SizeOf of this struct is passed as cbSize, so its managed size must
        /// match the native INPUT size or SendInput rejects the whole batch.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Input
        {
            public uint Type;
            public InputUnion ui;
        }

        /// <summary>
        /// Explicit layout puts all three members at offset 0, so the union is as large as its
        /// largest member, MouseInput. That size, not the keyboard member used here, gives INPUT
        /// the size SendInput expects.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InputUnion
        {
            [FieldOffset(0)] public MouseInput Mouse;
            [FieldOffset(0)] public KeyboardInput Keyboard;
            [FieldOffset(0)] public HardwareInput Hardware;
        }

        /// <summary>
        /// Mirrors KEYBDINPUT. ShowFindDialog and ChangeZoomRatio fill only this member of the
        /// union, with a virtual key, its scan code and a key-up flag on release.
        /// </summary>
        private struct KeyboardInput
        {
            /* [in] Virtual-key code. The code must be a value in the range 1 to 254.
             * If the dwFlags member specifies KEYEVENTF_UNICODE, wVk must be 0.
             * https://msdn.microsoft.com/ja-jp/library/windows/desktop/ms646271(v=vs.85).aspx */
            public ushort VirtualKey;

            /* [in] Hardware scan code for a key.
             * If dwFlags specifies KEYEVENTF_UNICODE, wScan specifies a Unicode character which is to be sent to the foreground application. */
            public ushort ScanCode;

            /* [in] Specifies various aspects of a keystroke.
             * https://msdn.microsoft.com/ja-jp/library/windows/desktop/ms646271(v=vs.85).aspx */
            public uint Flags;

            /* [in] Time stamp for the event, in milliseconds.
             * If this parameter is zero, the system will provide its own time stamp. */
            public uint Time;

            /* [in] Specifies an additional value associated with the keystroke.
             * Use the GetMessageExtraInfo function to obtain this information. */
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Mirrors MOUSEINPUT. It is the widest union member on both 32-bit and 64-bit, because of
        /// the pointer-sized ExtraInfo after four 32-bit fields, so it fixes the size of Input.
        /// </summary>
        private struct MouseInput
        {
            public int X;
            public int Y;
            public uint Data;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Mirrors HARDWAREINPUT. It is declared so the union has the same set of members as the
        /// native INPUT.
        /// </summary>
        private struct HardwareInput
        {
            public uint uMsg;
            public ushort wParamL;
            public ushort wParamH;
        }

        /// <summary>
        /// Win32 values: INPUT_KEYBOARD selects the keyboard union member. MAPVK_VK_TO_VSC tells
        /// MapVirtualKey to turn a virtual key into a scan code. KEYEVENTF_KEYUP marks a release
        /// event.
        /// </summary>
        private const uint INPUT_KEYBOARD = 1;
        private const uint MAPVK_VK_TO_VSC = 0;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;

        #endregion

        private bool IsCtrlLinkClicked = false;
        public bool isPressCtrl = false;
        private bool IsOnClickDefine = false;
        /// <summary>
        /// Host object exposed to page script under the name "ssbp". It is created lazily in the
        /// InitializationCompleted handler and reused if already set. CloseApp disposes it and sets
        /// it back to null.
        /// </summary>
        public ScriptInterface m_ScriptInterface;
        /// <summary>
        /// Holds the result of the last mousedown message posted by the injected page script. It is
        /// true only when that button was the middle button. NewWindowRequested reads it to open
        /// the new tab in the background.
        /// </summary>
        private bool IsMiddleButtonPressed = false;
        private WebBrowserReadyState ReadyState = WebBrowserReadyState.Uninitialized;
        /// <summary>
        /// Base64 certificate text taken from the first entry of the last security state event,
        /// when the state was "secure" or "insecure-broken". Otherwise it is null.
        /// ShowCertificateDialog decodes it.
        /// </summary>
        private string Certificate = null;
        /// <summary>
        /// Last parsed Security.visibleSecurityStateChanged payload. IsTrustSite and
        /// CertErrorMessage are derived from it, and it stays null until the first event arrives.
        /// </summary>
        private SecurityInfo SecurityCertInfo = null;
        /// <summary>
        /// Handle of the first child window with class Chrome_WidgetWin_1, found once in the
        /// InitializationCompleted handler. It is the target of SetFocus before synthesized keys.
        /// It stays zero if no such child exists.
        /// </summary>
        private IntPtr ChromeWidgetWindow = IntPtr.Zero;

        /// <summary>
        /// Two halves of readiness. _webview2Initialized is set at the end of the
        /// InitializationCompleted handler, and also on its failure path. _controlInitialized is
        /// set at the end of Initialize. IsWebview2Initialized needs both.
        /// </summary>
        private bool _webview2Initialized = false;
        private bool _controlInitialized = false;
        /// <summary>
        /// The two deferral flags are set only for tabs created from another tab's
        /// NewWindowRequested. They make NavigationCompleted repeat Security.enable and the
        /// mousedown script once. _isSetInitSecureSite records that a security state already
        /// arrived while the first flag was set, which skips that repeat.
        /// </summary>
        private bool _setSecurityChangedDeferral = false;
        private bool _setMouseEventDeferral = false;
        private bool _isSetInitSecureSite = false;

        /// <summary>
        /// Controller read by reflection from a non-public property of the WPF WebView2 control. It
        /// is used only by NotifyLocationChanged, and it stays null if the property is not found.
        /// </summary>
        private CoreWebView2Controller m_CoreWebView2Controller = null;
        private bool IsCahangeUA = false;

        /// <summary>
        /// Supplied by the opener's NewWindowRequested. Initialize assigns this tab's CoreWebView2
        /// to Args.NewWindow and then completes the Deferral, so the popup's content is loaded into
        /// this tab instead of a separate window.
        /// </summary>
        protected internal CoreWebView2Deferral Deferral;
        protected internal CoreWebView2NewWindowRequestedEventArgs Args;

        /// <summary>
        /// Static file paths under GrobalInfo.Webview2DirPath. They are filled by the first
        /// instance's Initialize and shared by every later instance.
        /// </summary>
        private static string ProxyAuthFile;
        private static string CookiesFile;
        /// <summary>
        /// Key given to SysUtil.EncryptString and DecryptString for the proxy credentials file.
        /// Save and restore must use the same key for a saved file to read back.
        /// </summary>
        private const string ProxyAuthKey = "<PROXY_AUTH_KEY>";

        /// <summary>
        /// Gives keyboard focus to the Chromium widget window so that input injected by SendInput
        /// reaches the page rather than the WPF host.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetFocus", SetLastError = true)]
        static extern IntPtr SetFocus(IntPtr hwnd);

        /// <summary>
        /// Injects the input records in array order. It returns how many records were inserted.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendInput", SetLastError = true)]
        static extern uint SendInput(uint nInputs, Input[] pInputs, int cbsize);

        /// <summary>
        /// ANSI entry point of MapVirtualKey. With MAPVK_VK_TO_VSC it returns the scan code for a
        /// virtual key, which is placed beside the virtual key in each record.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MapVirtualKeyA")]
        static extern uint MapVirtualKey(uint wCode, uint wMapType);

        /// <summary>
        /// Both this property and InnerBrowser return the WebView2 element declared in the XAML
        /// under the name Browser.
        /// </summary>
        public Microsoft.Web.WebView2.Wpf.WebView2 WebView2Browser
        {
            get { return this.Browser; }
        }

        public event EventHandler<WebpageLoadedEventArgs> WebpageLoaded;
        public event EventHandler<StatusTextChangedEventArgs> StatusTextChanged;
        public event EventHandler<OpenNewTabEventArgs> OpenNewTab;
        public event EventHandler<WebpageLoadingEventArgs> WebpageLoading;
        public event EventHandler<WebpageLoadingEventArgs> WebpageLoad;
        public event EventHandler<WebpageLoadedEventArgs> AddBookmark;
        public event EventHandler<WebpageEventArgs> WebPageClosed;
        public event EventHandler<ChangeTabEventArgs> ChangeTab;
        public event EventHandler<GetFaviconCompletedEventArgs> GetFaviconCompletedEvent2;
        public event EventHandler<GetFaviconCompletedEventArgs> GetTouchIconCompletedEvent;
        public event EventHandler<GetFaviconCompletedEventArgs> UpdateFaviconCompletedEvent;
        public event EventHandler<SecurityStateChangedEventArgs> SecurityProblem;
        public event EventHandler<EncryptionLevelChangedEventArgs> EncryptionLevelChanged;
        public event EventHandler<EventArgs> SSGAuthError;

        public event EventHandler<EventArgs> FocusedAddressBar;
        public event EventHandler<WebpageLoadedEventArgs> DocumetTitleChanged;
        public event EventHandler<QuickAccessExecEventArgs> QuickAccessExec;
        public event EventHandler<QuickAccessDropCompleteEventArgs> QuickAccessDropComplete;
        public event EventHandler<DownloadStartedEventArgs> DownloadItemCreataed;

        public event EventHandler<EventArgs> BrowserZoomRatioChanged;

        /// <summary>
        /// Routed event wrappers. Handlers are stored on the element through AddHandler, and the
        /// registered events bubble up the visual tree.
        /// </summary>
        public event RoutedEventHandler BrowserProgressChanged
        {
            add { AddHandler(BrowserProgressChangedEvent, value); }
            remove { RemoveHandler(BrowserProgressChangedEvent, value); }
        }

        public event RoutedEventHandler GetFavionConmpleted
        {
            add { AddHandler(GetFavionConmpletedEvent, value); }
            remove { RemoveHandler(GetFavionConmpletedEvent, value); }
        }

        public bool IsKeyEventFire { get; set; } = false;

        /// <summary>
        /// Returns "" when there is no control or Source, when the page is about:blank, and when
        /// reading the source throws. Callers therefore treat "" as "no real page", which is how
        /// SourceChanged and NavigationCompleted tell the initial blank page apart.
        /// </summary>
        public string BrowserUrlString
        {
            get
            {
                try {
                    if (null == Browser || null == Browser.Source || Browser.Source.AbsoluteUri == BrowserControl.BROWSER_INIT_URL) {
                        return "";
                    }
                    return Browser.Source.AbsoluteUri;
                }
                catch { return ""; }
            }
        }

        /// <summary>
        /// Returns "" until CoreWebView2 exists, so it can be read before initialization finishes.
        /// </summary>
        private string DocumentTitle
        {
            get
            {
                if ((null != Browser) && (null != Browser.CoreWebView2)) {
                    return Browser.CoreWebView2.DocumentTitle;
                }
                else {
                    return "";
                }
            }
        }

        /// <summary>
        /// Network error text from the last security state event, or "" when no event has been
        /// received yet.
        /// </summary>
        public string CertErrorMessage
        {
            get
            {
                if (SecurityCertInfo != null) {
                    return SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificateNetworkError;
                }
                return "";
            }
        }

        public Microsoft.Web.WebView2.Wpf.WebView2 InnerBrowser
        {
            get { return Browser; }
        }

        /// <summary>
        /// Both flags must be true. WaitInitialized polls this before navigation, search and
        /// closing.
        /// </summary>
        public bool IsWebview2Initialized
        {
            get { return (_webview2Initialized && _controlInitialized); }
        }

        /// <summary>
        /// Set by the first HistoryChanged event. CanBack and CanForward report false until then,
        /// even if CoreWebView2 exists.
        /// </summary>
        public bool HistoryChangedRaised { get; set; } = false;

        /// <summary>
        /// logger.
        /// </summary>
        private readonly Logger logger = Logger.Instance;

        /// <summary>
        /// BackgroundWorker that only sleeps, so that RunWorkerCompleted can set focus a little
        /// later on the thread that started it. Its handlers are attached in the
        /// InitializationCompleted handler and detached in CloseApp.
        /// </summary>
        private System.ComponentModel.BackgroundWorker SetFocusWorker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Normal tab. Initialize is async void, so the constructor returns before WebView2 is
        /// ready, and callers must go through WaitInitialized or check IsWebview2Initialized.
        /// </summary>
        public BrowserControl()
        {
            AppTye = AppType.APP_BROWSER;
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Popup tab created for a NewWindowRequested event. The deferral and args are stored only
        /// when def is non-null. Initialize completes the deferral after this tab's CoreWebView2
        /// exists.
        /// </summary>
        public BrowserControl(CoreWebView2Deferral def, CoreWebView2NewWindowRequestedEventArgs arg)
        {
            AppTye = AppType.APP_BROWSER;
            InitializeComponent();

            if (null != def) {
                this.Deferral = def;
                this.Args = arg;
            }
            Initialize();
        }

        #region IContainer

        /// <summary>
        /// Mouse back and forward side buttons map to history navigation. Both are ignored when the
        /// matching Can property is false.
        /// </summary>
        public override void XButton1Click()
        {
            GoBack();
        }

        public override void XButton2Click()
        {
            GoForward();
        }

        /// <summary>
        /// Focus is not set here but queued through SetViewerFocus, which sets it about 50 ms
        /// later.
        /// </summary>
        public override void SetFocus()
        {
            if (null != this.Browser)
                SetViewerFocus();
        }

        /// <summary>
        /// False before the first HistoryChanged event and before full initialization. After that
        /// it reflects WebView2's own back history.
        /// </summary>
        public override bool CanBack
        {
            get
            {
                if (!HistoryChangedRaised ||
                    (null == Browser) || (null == Browser.CoreWebView2) || (!IsWebview2Initialized)) {
                    return false;
                }
                return Browser.CoreWebView2.CanGoBack;
            }
        }

        public override bool CanForward
        {
            get
            {
                if (!HistoryChangedRaised ||
                    (null == Browser) || (null == Browser.CoreWebView2) || (!IsWebview2Initialized)) {
                    return false;
                }
                return Browser.CoreWebView2.CanGoForward;
            }
        }

        /// <summary>
        /// CanBack already covers a null control and an unready control, so Browser is only
        /// dereferenced when navigation is possible.
        /// </summary>
        public override void GoBack()
        {
            if (CanBack) {
                logger.WriteInfoLog("BrowserGoBack.[{0}]", Uid);
                Browser.GoBack();
            }
        }

        public override void GoForward()
        {
            if (CanForward) {
                logger.WriteInfoLog("BrowserGoForward.[{0}]", Uid);
                Browser.GoForward();
            }
        }

        /// <summary>
        /// Does nothing until both initialization flags are set.
        /// </summary>
        public override void GoRefresh()
        {
            if (!IsWebview2Initialized) {
                return;
            }

            Browser.Reload();
        }

        /// <summary>
        /// After stopping, publishes WebpageLoaded with the current title and URL, passing false as
        /// the last argument, where NavigationCompleted passes true. Subscribers get a loaded
        /// message as soon as the user stops.
        /// </summary>
        public override void GoStop()
        {
            if (!IsWebview2Initialized) {
                return;
            }

            Browser.Stop();

            WebpageLoadedEventArgs eventArgs = new WebpageLoadedEventArgs(DocumentTitle, BrowserUrlString, null, false);
            eventArgs.Uid = Uid;
            AppManager.Instance.Messaging.WebpageLoaded.Publish(eventArgs);
        }

        public override void NavigateUrl(string url)
        {
            Uri uri;

            if (System.Uri.TryCreate(url, UriKind.Absolute, out uri)) {

                if (null != uri) {

                    if ((uri.Scheme == "http") || (uri.Scheme == "https")) {
                        ArriveNewPage(uri.AbsoluteUri);
                    }
                    else {
                        ArriveNewPage(url);
                    }
                }
                else {
                    ArriveNewPage(url);
                }
            }
            else {
                ArriveNewPage(url);
            }
        }

        /// <summary>
        /// Skips scheme handling and the readiness wait, so it needs CoreWebView2 to already exist.
        /// </summary>
        public override void NavigateUrlDirect(string url)
        {
            Browser.CoreWebView2.Navigate(url);
        }

        public override string GetLocationUrl()
        {
            return BrowserUrlString;
        }

        /// <summary>
        /// Three-way result taken from the last security state, compared without case: "secure"
        /// gives true, "neutral" gives null, and anything else, including no state yet, gives
        /// false.
        /// </summary>
        public override bool? IsTrustSite
        {
            get
            {
                if (null != SecurityCertInfo && string.Compare("secure", SecurityCertInfo.visibleSecurityState.securityState, true) == 0) {
                    return true;
                }
                else if (null != SecurityCertInfo && string.Compare("neutral", SecurityCertInfo.visibleSecurityState.securityState, true) == 0) {
                    return null;
                }
                return false;
            }
        }

        #endregion

        public static string BROWSER_INIT_URL = "about:blank";
        public static string BROWSER_CLOSE_URL = "edge://closetab/";
        public static string BROWSER_CLOSE_ALL_URL = "edge://closetab/all/";
        public static string BROWSER_QUIT_APP_URL = "edge://quitapp/";

        /// <summary>
        /// Registered once for the type. Bubble routing lets ancestor elements handle these events.
        /// </summary>
        public static readonly RoutedEvent BrowserProgressChangedEvent =
            EventManager.RegisterRoutedEvent("BrowserProgressChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserControl));

        public static readonly RoutedEvent GetFavionConmpletedEvent =
            EventManager.RegisterRoutedEvent("GetFavionConmpleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserControl));
        private static object FaviconLockObj = new object();

        /// <summary>
        /// Static and shared by all tabs. It records that GrobalInfo.DefaultUserAgent has been
        /// captured from a browser's settings.
        /// </summary>
        public static bool SetUA = false;

        /// <summary>
        ///	ブラウザが初期化された時に呼び出される
        /// </summary>
        private async void Initialize()
        {
            // Runs as async void from the constructor. Each await resumes on the UI thread, so the
            // steps below stay in order relative to one another, but they can interleave with the
            // InitializationCompleted handler and with calls from outside.
            this.InitializeComponent();

            // The first instance fixes both static paths. Later instances keep them even if
            // Webview2DirPath has changed since.
            if (null == ProxyAuthFile) {
                ProxyAuthFile = GrobalInfo.Webview2DirPath + "\\ProxyAuth.ssbp";
            }
            if (null == CookiesFile) {
                CookiesFile = GrobalInfo.Webview2DirPath + "\\Cookies.ssbp";
            }
            
            Browser.Name = "WELRITRAWebView2";

            // Subscribed before EnsureCoreWebView2Async, which raises InitializationCompleted, so
            // the handler that wires the rest of the events is not missed.
            Browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
            Browser.NavigationStarting += Browser_NavigationStarting;
            Browser.NavigationCompleted += Browser_NavigationCompleted;
            Browser.KeyDown += Browser_KeyDown;

            // Only entries starting with "--" are kept, each trimmed and preceded by a space. For
            // example ["--disable-gpu", "x", "--lang=ja "] gives " --disable-gpu --lang=ja". An
            // entry with leading spaces does not start with "--" and is dropped.
            string additionalArgs = "";
            if (null != GrobalInfo.AdditionalBrowserArgList) {
                foreach (var item in GrobalInfo.AdditionalBrowserArgList) {
                    if (item.StartsWith("--")) {
                        additionalArgs += " " + item.Trim();
                    }
                }
            }

            // With no extra arguments the options carry null instead of an empty string.
            CoreWebView2EnvironmentOptions options = null;
            if (string.IsNullOrEmpty(additionalArgs)) {
                options = new CoreWebView2EnvironmentOptions(null, null, null);
            }
            else {
                options = new CoreWebView2EnvironmentOptions(additionalArgs, null, null);
            }

            string userDataFolder = AppManager.Instance.AppOption.CacheDir;
            // CacheDir is the user data folder, so profile, cookies and cache live there.
            // ConfigureAwait(true) keeps the rest of the method on the UI thread, which the WPF
            // control requires.
            var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options).ConfigureAwait(true);

            await Browser.EnsureCoreWebView2Async(env);
            if (null != Browser && null != Browser.CoreWebView2) {
                // The download folder is set on the profile. The security event receiver is
                // attached before Security.enable below, so the first state change after enabling
                // reaches the handler.
                Browser.CoreWebView2.Profile.DefaultDownloadFolderPath = GrobalInfo.DownloadDir;
                Browser.CoreWebView2.GetDevToolsProtocolEventReceiver("Security.visibleSecurityStateChanged").DevToolsProtocolEventReceived += SecurityStateChanged_DevToolsProtocolEventReceived;
            }
            // Turns on the DevTools Security domain. Without it
            // Security.visibleSecurityStateChanged is never raised and the security fields stay
            // null.
            await Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Security.enable", "{}");
            logger.WriteInfoLog("CallDevToolsProtocolMethodAsync completed.[{0}]", Uid);

            // When middle-click opening is not active, every new document posts {event, button} on
            // mousedown. CoreWebView2_WebMessageReceived reads it, and NewWindowRequested later
            // uses it to choose a background tab. The script applies only to documents created
            // after it is added.
            if (null != Browser && null != Browser.CoreWebView2 && !GrobalInfo.MouseMiddleClickOpenActive) {
                string strScript = "(() => {" +
                                   "    document.addEventListener('mousedown', function(e){" +
                                   "        let message = { 'event' : 'mousedown', 'button' : e.button };" +
                                   "        window.chrome.webview.postMessage(message);" +
                                   "    });" +
                                   "    return;" +
                                   "})();";
                await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(strScript);
                logger.WriteInfoLog("AddScriptToExecuteOnDocumentCreatedAsync completed.[{0}]", Uid);
            }

            // A 300 ms pause comes before the popup hand-off and the resource hooks below.
            await Task.Delay(300);
            if (null != Browser && null != Browser.CoreWebView2) {
                // Popup path. The deferral flags make the first NavigationCompleted repeat the
                // security and script setup. NewWindow must be assigned before Deferral.Complete.
                // The zoom is applied here because the InitializationCompleted handler skips it
                // while a Deferral exists.
                if (null != Deferral) {
                    _setSecurityChangedDeferral = true;
                    _setMouseEventDeferral = true;

                    Args.NewWindow = Browser.CoreWebView2;
                    Deferral.Complete();

                    SetBrowserZoomRatio(AppManager.Instance.BrowserDefaultZoomRatio);
                }

                // OneGateAPI registers its resource filter before the request and response
                // handlers are attached. CoreWebView2_BasicAuthenticationRequested1 is attached
                // for every tab, independent of the proxy handler added in the
                // InitializationCompleted handler.
                AppManager.Instance.OneGateAPI.AddWebResourceRequestedFilter(Browser.CoreWebView2);
                Browser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                Browser.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
                Browser.CoreWebView2.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested1;
            }

            // Set last, so IsWebview2Initialized cannot turn true before the resource hooks are in
            // place.
            _controlInitialized = true;
            logger.WriteInfoLog("Control InitializationCompleted.[{0}][{1}]", _controlInitialized, Uid);
        }

        /// <summary>
        /// Hands every basic authentication request to OneGateAPI's handler for the browser
        /// process.
        /// </summary>
        private void CoreWebView2_BasicAuthenticationRequested1(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {
            AppManager.Instance.OneGateAPI.HandleBasicAuthenticationRequestedForBrowserProcess(e);
        }

        /// <summary>
        /// Callback for EnumChildWindows. Returning false stops the enumeration at the first window
        /// whose class is Chrome_WidgetWin_1, compared without case. A failed GetClassName returns
        /// true so the search goes on with the next child.
        /// </summary>
        private bool EnumChildProc(IntPtr hWnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(128);
            if (Win32.GetClassName(hWnd, buffer, buffer.Capacity) == 0) return true;  // エラーの場合はスキップ

            if (string.Compare("Chrome_WidgetWin_1", buffer.ToString(), true) == 0) {
                ChromeWidgetWindow = hWnd;
                return false;
            }
            return true;
        }

        public bool IsPdfView()
        {
            bool isPdfView = false;
            try {
                Uri uri;
                if (Browser != null && Browser.Source != null 
                                    && System.Uri.TryCreate(Browser.Source.AbsoluteUri, UriKind.RelativeOrAbsolute, out uri) 
                                    && string.Compare(Path.GetExtension(uri.AbsolutePath), ".pdf", true) == 0) {
                    isPdfView = true;
                }
            }
            catch {
                isPdfView = false;
            }
            return isPdfView;
        }

        /// <summary>
        /// middle click open new tabse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Parses the message posted by the injected mousedown script. In the DOM's
            // MouseEvent.button, 1 is the middle button, so any other button resets the flag to
            // false.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(MouseEvent));
            MouseEvent outputJson;
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(e.WebMessageAsJson)))
            {
                outputJson = (MouseEvent)jsonSerializer.ReadObject(stream);
            }

            IsMiddleButtonPressed = (outputJson.Button == "1");
        }

        /// <summary>
        /// KeyDown event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Browser_KeyDown(object sender, KeyEventArgs e)
        {
            //  Press Ctrl + 0 / NumPad0, reset the zoom ratio
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                // Exact modifier comparison: Ctrl+0 or Ctrl+NumPad0 resets zoom to 100%, raises
                // BrowserZoomRatioChanged and marks the key handled, but Ctrl+Shift+0 does not
                // match.
                if (e.Key == Key.D0 || e.Key == Key.NumPad0) {
                    SetBrowserZoomRatio(1d);
                    OnBrowserZoomRatioChanged(new EventArgs());
                    e.Handled = true;
                    return;
                }
            }

            // Ctrl+Shift+S is marked handled and returns before publishing, so neither the page
            // nor the BrowserKeyDown subscribers see it.
            if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) {
                if (e.Key == Key.S) {
                    e.Handled = true;
                    return;
                }
            }

            // Other keys are published. Each modifier flag uses exact equality, so at most one is
            // true. Ctrl+Shift+T, for example, sets all three to false. Handled is copied back
            // after Publish, so subscribers must set it before Publish returns.
            BrowserKeyDownEventArgs eventArgs = new BrowserKeyDownEventArgs();
            eventArgs.Uid = Uid;

            eventArgs.DownKey = e.Key;
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                eventArgs.IsCtrlDown = true;
            }
            else {
                eventArgs.IsCtrlDown = false;
            }
            if (Keyboard.Modifiers == ModifierKeys.Shift) {
                eventArgs.IsShiftDown = true;
            }
            else {
                eventArgs.IsShiftDown = false;
            }
            if (Keyboard.Modifiers == ModifierKeys.Alt) {
                eventArgs.IsAltDown = true;
            }
            else {
                eventArgs.IsAltDown = false;
            }

            AppManager.Instance.Messaging.BrowserKeyDown.Publish(eventArgs);

            e.Handled = eventArgs.Handled;
        }

        /// <summary>
        /// Second half of initialization, raised during EnsureCoreWebView2Async. It applies
        /// settings, wires the CoreWebView2 events that CloseApp later removes, exposes the script
        /// interface, finds the Chromium widget window, restores or clears saved data once per
        /// process, captures the controller and sets _webview2Initialized last.
        /// </summary>
        private async void Browser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            logger.WriteInfoLog("Browser_CoreWebView2InitializationCompleted. ST[{0}]", Uid);
            // On failure the flag is still set to true, so IsWebview2Initialized can become true
            // once Initialize also finishes, and WaitInitialized stops waiting. The calls after it
            // then meet the null checks that guard them.
            if (!e.IsSuccess || null == Browser.CoreWebView2) {
                MessageBox.Show($"WebView2 creation failed with exception = {e.InitializationException}");
                _webview2Initialized = true;
                logger.WriteErrorLog(e.InitializationException.Message);
                logger.WriteInfoLog("CoreWebView2 InitializationCompleted.[{0}]", _webview2Initialized);
                return;
            }

            if (GrobalInfo.DevToolEnabled) {
                Browser.CoreWebView2.Settings.AreDevToolsEnabled = true;
            }
            else {
                Browser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            }

            // Stores the browser's user agent in GrobalInfo the first time, and again whenever a
            // later browser reports one that differs, compared without case.
            if (!SetUA || 0 != string.Compare(GrobalInfo.DefaultUserAgent, Browser.CoreWebView2.Settings.UserAgent, true)) {
                GrobalInfo.DefaultUserAgent = Browser.CoreWebView2.Settings.UserAgent;
                SetUA = true;
            }

            // The built-in status bubble is hidden. Status text reaches the app through the
            // StatusBarTextChanged handler attached below.
            Browser.CoreWebView2.Settings.IsStatusBarEnabled = false;
            AppManager.Instance.OneGateAPI.InitializeFromOptions(AppManager.Instance.AppOption, Browser.CoreWebView2);

            // CloseApp removes this same set of handlers. Adding a subscription here needs a
            // matching removal there.
            Browser.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            Browser.CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;
            Browser.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            Browser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            Browser.CoreWebView2.WindowCloseRequested += CoreWebView2_WindowCloseRequested;
            Browser.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
            Browser.CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
            Browser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            Browser.CoreWebView2.FaviconChanged += CoreWebView2_FaviconChanged;
            // The proxy credential handler is attached only when browsing data may be saved.
            // CloseApp detaches it under the same condition.
            if (GrobalInfo.AllowSaveBrowsingData) {
                Browser.CoreWebView2.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested;
            }
            
            Browser.CoreWebView2.StatusBarTextChanged += CoreWebView2_StatusBarTextChanged;
            Browser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
            Browser.ZoomFactorChanged += Browser_ZoomFactorChanged;
            Browser.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;

            // Reuses an existing script interface. "ssbp" must match the name given to
            // RemoveHostObjectFromScript in CloseApp.
            if (null == m_ScriptInterface) {
                m_ScriptInterface = new ScriptInterface(this);
            }
            Browser.CoreWebView2.AddHostObjectToScript("ssbp", m_ScriptInterface);

            // Finds the Chromium widget child window used as the focus and key target.
            Win32.EnumChildWindows(Browser.Handle, EnumChildProc, IntPtr.Zero);

            // Static flag, so only the first tab to finish initialization restores or clears data.
            // With saving allowed it restores credentials and cookies and copies the credentials
            // to GrobalInfo. Otherwise it deletes both files and clears the credentials and
            // cookies.
            if (RestoredBrowserData == false) {
                RestoredBrowserData = true;
                if (GrobalInfo.AllowSaveBrowsingData) {
                    RestoreProxyAuthInfo(ProxyAuthFile);
                    RestoreBrowserCookies(CookiesFile);
                    GrobalInfo.ProxyId = ProxyAuth.User;
                    GrobalInfo.ProxyPass = ProxyAuth.Password;
                }
                else {
                    ClearProxyAuthInfo();
                    ClearBrowserCookies();
                }
            }

            // Reads the control's non-public CoreWebView2Controller property. If the property is
            // absent, the field stays null and NotifyLocationChanged does nothing.
            System.Reflection.PropertyInfo controllerProp = Browser.GetType().GetProperty("CoreWebView2Controller", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (controllerProp != null) {
                m_CoreWebView2Controller = (controllerProp.GetValue(Browser)) as Microsoft.Web.WebView2.Core.CoreWebView2Controller;
            }

            // Normal tabs take the default zoom here. Popup tabs take it in Initialize after the
            // deferral completes.
            if (null == Deferral) {
                SetBrowserZoomRatio(AppManager.Instance.BrowserDefaultZoomRatio);
            }
            
            // The focus worker is wired only now, so SetViewerFocus before this point runs an
            // empty worker that sets no focus.
            SetFocusWorker.DoWork += new DoWorkEventHandler(ViewerFocus_DoWork);
            SetFocusWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);

            // Set last, so IsWebview2Initialized implies all of the wiring above has happened.
            _webview2Initialized = true;
            logger.WriteInfoLog("Init ZoomFactor:{0}", AppManager.Instance.BrowserDefaultZoomRatio.ToString());
            logger.WriteInfoLog("CoreWebView2 InitializationCompleted.[{0}][{1}]", _webview2Initialized, Uid);
        }

        /// <summary>
        ///	favicon を取得した時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CoreWebView2_FaviconChanged(object sender, object e)
        {
            // Checked again after the await because the tab may be closed meanwhile. The PNG
            // stream goes to subscribers and is not disposed here.
            if (null != Browser && null != Browser.CoreWebView2) {
                System.IO.Stream stream = await Browser.CoreWebView2.GetFaviconAsync(CoreWebView2FaviconImageFormat.Png);
                if (null != Browser && null != Browser.CoreWebView2) {
                    GetFaviconCompletedEventArgs eventArgs = new GetFaviconCompletedEventArgs();
                    eventArgs.Uid = Uid;
                    eventArgs.PageTitle = Browser.CoreWebView2.DocumentTitle;
                    eventArgs.PageUrl = BrowserUrlString;
                    eventArgs.FaviconStream = stream;
                    AppManager.Instance.Messaging.GetFaviconCompleted.Publish(eventArgs);
                }
            }
        }

        /// <summary>
        /// Edits WebView2's context menu before it is shown. Removals run from the end of the list
        /// backwards, so RemoveAt does not shift items that are still to be checked.
        /// </summary>
        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            if (null == Browser || null == Browser.CoreWebView2) {
                return;
            }

            bool isExistOpenLinkInNewWindowMenu = false;
            IList<CoreWebView2ContextMenuItem> menuList = e.MenuItems;
            for (int i0 = menuList.Count - 1; i0 >= 0; i0--) {
                if (menuList[i0].Name == "openLinkInNewWindow") {
                    menuList.RemoveAt(i0);
                    isExistOpenLinkInNewWindowMenu = true;
                }
                else if (menuList[i0].Name == "share") {
                    menuList.RemoveAt(i0);
                }
                else if (menuList[i0].Name == "print") {
                    menuList.RemoveAt(i0);
                }
                else if (menuList[i0].Name == "webCapture") {
                    menuList.RemoveAt(i0);
                }
                else if (menuList[i0].Name == "moreTools") {
                    // Only the "share" child under moreTools is removed, and the parent entry is
                    // dropped only when that leaves it empty.
                    if (null != menuList[i0].Children && menuList[i0].Children.Count > 0) {
                        for (int i1 = menuList[i0].Children.Count - 1; i1 >= 0; i1--) {
                            if (menuList[i0].Children[i1].Name == "share") {
                                menuList[i0].Children.RemoveAt(i1);
                                break;
                            }
                        }
                        if (menuList[i0].Children.Count == 0) {
                            menuList.RemoveAt(i0);
                        }
                    }
                }
            }

            // When the menu had "open link in new window", two custom items replace it at the top:
            // index 0 opens the link in a new tab and index 1 opens it in a new window. Each
            // handler posts to the current SynchronizationContext, so publishing OpenNewTab
            // happens after the selection callback returns.
            if (isExistOpenLinkInNewWindowMenu) {
                CoreWebView2ContextMenuItem tabInNewTabMenu = Browser.CoreWebView2.Environment.CreateContextMenuItem(ItemResource.OpenInNewTab, null, CoreWebView2ContextMenuItemKind.Command);
                tabInNewTabMenu.CustomItemSelected += delegate (object send, object ex)
                {
                    var openUriString = e.ContextMenuTarget.LinkUri;

                    System.Threading.SynchronizationContext.Current.Post(_ =>
                    {
                        OpenNewTabEventArgs eventArgs = new OpenNewTabEventArgs(AppTye);
                        eventArgs.Uid = Uid;
                        eventArgs.IsActive = true;
                        eventArgs.IsCreatedByNewWindowEvent = true;
                        eventArgs.Url = e.ContextMenuTarget.LinkUri;
                        AppManager.Instance.Messaging.OpenNewTab.Publish(eventArgs);

                    }, null);
                };
                menuList.Insert(0, tabInNewTabMenu);

                CoreWebView2ContextMenuItem windowInNewTabMenu = Browser.CoreWebView2.Environment.CreateContextMenuItem(ItemResource.OpenInNewWindow, null, CoreWebView2ContextMenuItemKind.Command);
                windowInNewTabMenu.CustomItemSelected += delegate (object send, object ex)
                {
                    var openUriString = e.ContextMenuTarget.LinkUri;

                    System.Threading.SynchronizationContext.Current.Post(_ =>
                    {
                        OpenNewTabEventArgs eventArgs = new OpenNewTabEventArgs(AppTye);
                        eventArgs.Uid = Uid;
                        eventArgs.IsActive = true;
                        eventArgs.IsOpenNewWindow = true;
                        eventArgs.Url = e.ContextMenuTarget.LinkUri;
                        AppManager.Instance.Messaging.OpenNewTab.Publish(eventArgs);

                    }, null);
                };
                menuList.Insert(1, windowInNewTabMenu);
            }
        }

        /// <summary>
        ///	WebView2 内で発生した HTTP リクエスト
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            try {
                AppManager.Instance.OneGateAPI.ModifyHeader(e);
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.ToString());
            }
        }

        /// <summary>
        ///	HTTP レスポンスが返ってきた時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            try {
                await AppManager.Instance.OneGateAPI.WebResourceResponseReceived(e, Browser.CoreWebView2);
            }
            catch(OneGateAutoLoginFailedException ex) {
                AppManager.Instance.QuitApplication(ex.ExitCode);
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.ToString());
            }
        }

        /// <summary>
        ///	致命的なエラーによりプロセスが crash した時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_ProcessFailed(Object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // An unresponsive renderer is only logged. Every other failure kind publishes
            // WebpageClosed with IsProcessFailed, so the tab is closed rather than left blank.
            try {
                logger.WriteErrorLog(string.Format("ProcessDescription:{0} ProcessFailedKind:{1} Reason:{2}[{3}]", e.ProcessDescription, e.ProcessFailedKind.ToString(), e.Reason.ToString(), Uid));
                if (CoreWebView2ProcessFailedKind.RenderProcessUnresponsive == e.ProcessFailedKind) {
                    return;
                }
                else {
                    if (null != Browser) {
                        WebpageClosedEventArgs eventArgs = new WebpageClosedEventArgs(Uid);
                        eventArgs.IsProcessFailed = true;
                        AppManager.Instance.Messaging.WebpageClosed.Publish(eventArgs);
                    }
                }
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles only the proxy's credential challenge. A URI that is not absolute, or whose
        /// authority differs from GrobalInfo.ProxyString without case, is logged and left
        /// untouched. The branches below form a small state machine on the static ProxyAuthStatus,
        /// advanced by NavigationCompleted.
        /// </summary>
        private void CoreWebView2_BasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
        {
            Uri authUri;
            if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out authUri)) {
                logger.WriteInfoLog("BasicAuthenticationRequested. Failed to Uri.TryCreate.[{0}][{1}]", e.Uri, Uid);
                return;
            }
            if (0 != string.Compare(authUri.Authority, GrobalInfo.ProxyString, true)) {
                logger.WriteInfoLog("BasicAuthenticationRequested. WWW-Authenticate.[{0}][{1}]", e.Uri, Uid);
                return;
            }

            logger.WriteInfoLog("BasicAuthenticationRequested. Proxy-Authenticate.[{0}][{1}]", e.Uri, Uid);
            // A challenge while Processing re-sends the pending credentials without prompting, so
            // several requests during one login do not each open a dialog.
            if (ProxyAuthStatus == BasicAuthStatus.Processing) {
                logger.WriteInfoLog("Proxy-Authenticate is processing.[{0}][{1}][{2}]", e.Uri, Uid, ProxyAuthStatus);
                e.Response.UserName = ProxyAuth.User;
                e.Response.Password = ProxyAuth.Password;
                return;
            }
            else if (ProxyAuthStatus == BasicAuthStatus.Canceled) {
                logger.WriteInfoLog("Proxy-Authenticate is canceling.[{0}][{1}][{2}]", e.Uri, Uid, ProxyAuthStatus);
                e.Cancel = true;
                e.Response.UserName = null;
                e.Response.Password = null;
                return;
            }
            else if (ProxyAuthStatus == BasicAuthStatus.Success || ProxyAuthStatus == BasicAuthStatus.Required || 
                     string.IsNullOrEmpty(ProxyAuth.User) || string.IsNullOrEmpty(ProxyAuth.Password)) {
                AuthInputDialog dialog = new AuthInputDialog(true);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                // Anything but an explicit true result counts as cancel: the request is canceled
                // and the shared credentials are wiped.
                if (true != dialog.WindowResult) {
                    logger.WriteInfoLog("Proxy-Authenticate canceled(UI).[{0}][{1}][{2}]", e.Uri, Uid, ProxyAuthStatus);
                    ProxyAuthStatus = BasicAuthStatus.Canceled;
                    e.Cancel = true;
                    // reset
                    ProxyAuth.User = null;
                    ProxyAuth.Password = null;
                    e.Response.UserName = null;
                    e.Response.Password = null;
                    return;
                }
                else {
                    // Accepted input becomes the shared credentials, is copied to GrobalInfo and
                    // is written to the file when saving is allowed. The state stays Processing
                    // until NavigationCompleted decides.
                    logger.WriteInfoLog("Proxy-Authenticate started(UI).[{0}][{1}][{2}]", e.Uri, Uid, ProxyAuthStatus);
                    ProxyAuthStatus = BasicAuthStatus.Processing;
                    ProxyAuth.User = dialog.UserId;
                    ProxyAuth.Password = dialog.Password;
                    e.Response.UserName = ProxyAuth.User;
                    e.Response.Password = ProxyAuth.Password;
                    GrobalInfo.ProxyId = ProxyAuth.User;
                    GrobalInfo.ProxyPass = ProxyAuth.Password;
                    if (GrobalInfo.AllowSaveBrowsingData) {
                        SaveProxyAuthInfo(ProxyAuthFile);
                    }
                }
            }
            else {
                // Stored credentials exist and no attempt is pending, so they are sent without
                // prompting.
                logger.WriteInfoLog("Proxy-Authenticate started.[{0}][{1}][{2}]", e.Uri, Uid, ProxyAuthStatus);
                ProxyAuthStatus = BasicAuthStatus.Processing;
                e.Response.UserName = ProxyAuth.User;
                e.Response.Password = ProxyAuth.Password;
            }
        }

        /// <summary>
        /// Passes IntPtr.Zero as the window argument to OneGateAPI's certificate handler. Errors
        /// are logged so the event still returns.
        /// </summary>
        private void CoreWebView2_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
        {
            try {
                AppManager.Instance.OneGateAPI.HandleClientCertificateRequested(e, IntPtr.Zero);
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.Message);
            }
        }

        /// <summary>
        /// Assigns the value just read back to ZoomFactor, falling back to 1.0 only if reading
        /// fails, then publishes ZoomChanged with the resulting factor.
        /// </summary>
        private void Browser_ZoomFactorChanged(object sender, EventArgs e)
        {
            Browser.ZoomFactor = GetBrowserZoomRatio();

            ZoomChangedEventArgs eventArgs = new ZoomChangedEventArgs();
            eventArgs.Uid = Uid;
            eventArgs.ZoomRatio = Browser.ZoomFactor;
            AppManager.Instance.Messaging.ZoomChanged.Publish(eventArgs);
        }

        /// <summary>
        ///	履歴リストが変更した時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
            // The flag is set before the null check, so CanBack and CanForward become usable even
            // if publishing is skipped.
            HistoryChangedRaised = true;
            if (null != Browser && null != Browser.CoreWebView2) {
                HistoryChangedEventArgs eventArgs = new HistoryChangedEventArgs(Uid, BrowserUrlString);
                AppManager.Instance.Messaging.HistoryChanged.Publish(eventArgs);
            }
        }

        /// <summary>
        ///	URL が変更した時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            // Nothing is published while the URL is about:blank or unreadable, because
            // BrowserUrlString returns "" for those.
            if (!string.IsNullOrEmpty(BrowserUrlString)) {
                SourceChangedEventArgs eventArgs = new SourceChangedEventArgs(BrowserUrlString);
                eventArgs.Uid = Uid;
                AppManager.Instance.Messaging.SourceChanged.Publish(eventArgs);
            }
        }

        /// <summary>
        ///	新しいウインドウを開く時が要求された時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Filters run in order: "tel" links when other schemes are disallowed, popups not
            // started by the user when popups are disallowed, then any "file" URL. A blocked
            // request sets Handled to true so WebView2 opens no window of its own.
            logger.WriteInfoLog("Add new tab.[CoreWebView2_NewWindowRequested ST]{0}[{1}][{2}]", e.IsUserInitiated.ToString(), e.Name, Uid);
            if (!GrobalInfo.AllowEtcShceme) {
                Uri uriTest = null;
                if (System.Uri.TryCreate(e.Uri, UriKind.RelativeOrAbsolute, out uriTest)) {
                    if (uriTest.Scheme == "tel") {
                        logger.WriteInfoLog("Scheme blocked.[{0}][{1}]", uriTest.Scheme, Uid);
                        e.Handled = true;
                        return;
                    }
                }
            }

            if (!GrobalInfo.AllowPopupWindow && !e.IsUserInitiated) {
                logger.WriteInfoLog("Popup blocked.[{0}]", Uid);
                e.Handled = true;
                return;
            }

            if (!string.IsNullOrEmpty(e.Uri)) {
                string scheme = null;
                Uri uri;
                if (System.Uri.TryCreate(e.Uri, UriKind.Absolute, out uri)) {
                    if (!string.IsNullOrEmpty(uri.Scheme)) {
                        scheme = uri.Scheme.ToLower();
                    }
                }
                if (!string.IsNullOrEmpty(scheme)) {
                    if (scheme == "file") {
                        logger.WriteInfoLog("Scheme blocked.[{0}][{1}]", scheme, Uid);
                        e.Handled = true;
                        return;
                    }
                }
            }

            // The tab opens in the background only for a user-initiated request made with the
            // middle button or with exactly Ctrl held. Otherwise IsActive keeps the value set by
            // the constructor.
            OpenNewTabEventArgs eventArgs = new OpenNewTabEventArgs(AppTye, "", true, false);
            eventArgs.Uid = Uid;
            eventArgs.IsCreatedByNewWindowEvent = true;
            if (e.IsUserInitiated) {
                if (IsMiddleButtonPressed || Keyboard.Modifiers == ModifierKeys.Control) {
                    eventArgs.IsActive = false;
                }
            }

            try {
                if (GrobalInfo.IsTraceMode) {
                    logger.WriteInfoLog("Add new tab.[CoreWebView2_NewWindowRequested 1]{0}[{1}][{2}]", e.IsUserInitiated.ToString(), e.Uri, Uid);
                }
                else {
                    logger.WriteInfoLog("Add new tab.[CoreWebView2_NewWindowRequested 1]{0}[{1}]", e.IsUserInitiated.ToString(), Uid);
                }
                // The deferral is taken before publishing. The new BrowserControl built from it
                // completes the deferral in Initialize after assigning NewWindow. Handled is true
                // on both paths, so WebView2 never opens its own window.
                eventArgs.Deferral = e.GetDeferral();
                eventArgs.Args = e;
                AppManager.Instance.Messaging.OpenNewTab.Publish(eventArgs);
                e.Handled = true;
            }
            catch (System.Exception ex) {
                e.Handled = true;
                logger.WriteErrorLog("View new window failed.[{0}][{1}]", ex.Message, Uid);
                logger.WriteErrorLog(ex.ToString());
            }
        }

        /// <summary>
        ///	新しいページを開始しようとした時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Uri uri;
            if (System.Uri.TryCreate(e.Uri, UriKind.Absolute, out uri)) {
                string schm = string.IsNullOrEmpty(uri.Scheme) ? "" : uri.Scheme.ToLower();

                if ("http" != schm && "https" != schm && "about" != schm && "file" != schm && "javascript" != schm) {
                    if ("blob" == schm) {
                        if ((false == uri.AbsolutePath.StartsWith("http://")) && (false == uri.AbsolutePath.StartsWith("https://"))) {
                            e.Cancel = true;
                            return;
                        }
                    }
                    else if ("edge" == schm) {
                        if (BROWSER_CLOSE_URL != uri.AbsoluteUri && BROWSER_CLOSE_URL.TrimEnd('/') != uri.AbsoluteUri && 
                            BROWSER_CLOSE_ALL_URL != uri.AbsoluteUri && BROWSER_CLOSE_ALL_URL.TrimEnd('/') != uri.AbsoluteUri &&
                            BROWSER_QUIT_APP_URL != uri.AbsoluteUri && BROWSER_QUIT_APP_URL.TrimEnd('/') != uri.AbsoluteUri) {
                            e.Cancel = true;
                            return;
                        }
                        else {
                            // Close tab: the navigation is canceled, PrepareClosing is set and
                            // WebpageClosed is published with IsShortCut, so the app closes this
                            // tab.
                            if (BROWSER_CLOSE_URL == uri.AbsoluteUri || BROWSER_CLOSE_URL.TrimEnd('/') == uri.AbsoluteUri) {
                                e.Cancel = true;
                                PrepareClosing = true;
                                logger.WriteInfoLog("Navigate for Close Tab:{0}", Uid);
                                WebpageClosedEventArgs eventArgs = new WebpageClosedEventArgs(Uid);
                                eventArgs.IsShortCut = true;
                                AppManager.Instance.Messaging.WebpageClosed.Publish(eventArgs);
                                return;
                            }
                            // Close all: ClosingPrepared is published instead, so the app decides
                            // how the other tabs close.
                            if (BROWSER_CLOSE_ALL_URL == uri.AbsoluteUri || BROWSER_CLOSE_ALL_URL.TrimEnd('/') == uri.AbsoluteUri) {
                                e.Cancel = true;
                                PrepareClosing = true;
                                logger.WriteInfoLog("Navigate for Close all Tab:{0}", Uid);
                                ClosingPreparedEventArgs eventArgs = new ClosingPreparedEventArgs(Uid);
                                AppManager.Instance.Messaging.ClosingPrepared.Publish(eventArgs);
                                return;
                            }
                            // Quit: QuitPrepared is published and PrepareClosing is left
                            // unchanged.
                            if (BROWSER_QUIT_APP_URL == uri.AbsoluteUri || BROWSER_QUIT_APP_URL.TrimEnd('/') == uri.AbsoluteUri) {
                                e.Cancel = true;
                                logger.WriteInfoLog("Navigate for Quit App:{0}", Uid);
                                QuitPreparedEventArgs eventQuit = new QuitPreparedEventArgs(Uid);
                                AppManager.Instance.Messaging.QuitPrepared.Publish(eventQuit);
                                return;
                            }
                        }
                    }
                    else {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Reached by every navigation not canceled above. It enables Stop and tells
            // subscribers which URL is loading.
            CanStop = true;
            WebpageLoadingEventArgs eventArgsLoading = new WebpageLoadingEventArgs(Uid);
            eventArgsLoading.PageUrl = e.Uri;
            AppManager.Instance.Messaging.WebpageLoading.Publish(eventArgsLoading);
        }

        /// <summary>
        ///	ナビゲーションが終る時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Stop is disabled first. The static proxy state then advances: a proxy-auth error
            // gives Required, a pending attempt with any other result gives Success, and a
            // canceled attempt resets to NotAuthed. Because the state is static, one tab's
            // navigation affects every tab.
            CanStop = false;
            if (false == e.IsSuccess) {
                logger.WriteErrorLog("Browser_NavigationCompleted.[{0}]", Uid);
            }
            else {
                logger.WriteInfoLog("Browser_NavigationCompleted[{0}]", Uid);
            }

            if (CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired == e.WebErrorStatus) {
                logger.WriteInfoLog("Proxy-Authenticate required.[{0}][{1}][{2}]", BrowserUrlString, Uid, e.WebErrorStatus.ToString());
                ProxyAuthStatus = BasicAuthStatus.Required;
            }
            else if (ProxyAuthStatus == BasicAuthStatus.Processing) {
                ProxyAuthStatus = BasicAuthStatus.Success;
                logger.WriteInfoLog("Proxy-Authenticate probably succeeded.[{0}][{1}][{2}]", BrowserUrlString, Uid, e.WebErrorStatus.ToString());
            }
            else if (ProxyAuthStatus == BasicAuthStatus.Canceled) {
                ProxyAuthStatus = BasicAuthStatus.NotAuthed;
                logger.WriteInfoLog("Proxy-Authenticate not authed.[{0}][{1}][{2}]", BrowserUrlString, Uid, e.WebErrorStatus.ToString());
            }

            // A failed navigation still publishes WebpageLoaded, so listeners leave their loading
            // state.
            if (false == e.IsSuccess) {
                logger.WriteErrorLog("NavigateError.[{0}]", e.WebErrorStatus.ToString());

                try {
                    if (null != Browser && null != Browser.CoreWebView2) {
                        WebpageLoadedEventArgs eventArgs = new WebpageLoadedEventArgs(DocumentTitle, BrowserUrlString, null, true);
                        eventArgs.Uid = Uid;
                        AppManager.Instance.Messaging.WebpageLoaded.Publish(eventArgs);

                        // Popup follow-up, done once: Security.enable is sent again only if no
                        // security state arrived while the flag was set. EncryptionLevelChanged is
                        // raised directly with Unknown.
                        if (true == _setSecurityChangedDeferral && !_isSetInitSecureSite) {
                            _setSecurityChangedDeferral = false;
                            await Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Security.enable", "{}");
                            if (null != EncryptionLevelChanged) {
                                EncryptionLevelChangedEventArgs encryption = new EncryptionLevelChangedEventArgs(WebBrowserEncryptionLevel.Unknown, false);
                                encryption.Url = Browser.Source;
                                EncryptionLevelChanged(this, encryption);
                            }
                        }

                        // Popup follow-up, done once: the mousedown script is added again when
                        // middle-click opening is not active.
                        if (true == _setMouseEventDeferral) {
                            _setMouseEventDeferral = false;
                            if (!GrobalInfo.MouseMiddleClickOpenActive) {
                                string strScript = "(() => {" +
                                                   "    document.addEventListener('mousedown', function(e){" +
                                                   "        let message = { 'event' : 'mousedown', 'button' : e.button };" +
                                                   "        window.chrome.webview.postMessage(message);" +
                                                   "    });" +
                                                   "    return;" +
                                                   "})();";
                                await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(strScript);
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }
            else {
                // Success path. The current URL is parsed only to fill EventFireUrl. A parse error
                // is logged and uri stays null.
                Uri uri = null;
                try {
                    if (!string.IsNullOrEmpty(BrowserUrlString)) {
                        System.Uri.TryCreate(BrowserUrlString, UriKind.RelativeOrAbsolute, out uri);
                    }
                }
                catch (Exception ex) {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }

                try {
                    // Success at about:blank, where BrowserUrlString is "". WebpageLoaded goes out
                    // without EventFireUrl, the popup follow-ups run, and the method returns
                    // early.
                    if (null != Browser && null != Browser.CoreWebView2 && string.IsNullOrEmpty(BrowserUrlString)) {
                        logger.WriteInfoLog("Browser.Url is null.[{0}]", Uid);
                        WebpageLoadedEventArgs eventArgs = new WebpageLoadedEventArgs(DocumentTitle, BrowserUrlString, null, true);
                        eventArgs.Uid = Uid;
                        AppManager.Instance.Messaging.WebpageLoaded.Publish(eventArgs);

                        if (true == _setSecurityChangedDeferral && !_isSetInitSecureSite) {
                            _setSecurityChangedDeferral = false;
                            await Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Security.enable", "{}");
                            if (null != EncryptionLevelChanged) {
                                EncryptionLevelChangedEventArgs encryption = new EncryptionLevelChangedEventArgs(WebBrowserEncryptionLevel.Unknown, false);
                                encryption.Url = Browser.Source;
                                EncryptionLevelChanged(this, encryption);
                            }
                        }

                        if (true == _setMouseEventDeferral) {
                            _setMouseEventDeferral = false;
                            if (!GrobalInfo.MouseMiddleClickOpenActive) {
                                string strScript = "(() => {" +
                                                   "    document.addEventListener('mousedown', function(e){" +
                                                   "        let message = { 'event' : 'mousedown', 'button' : e.button };" +
                                                   "        window.chrome.webview.postMessage(message);" +
                                                   "    });" +
                                                   "    return;" +
                                                   "})();";
                                if (null != Browser && null != Browser.CoreWebView2) {
                                    await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(strScript);
                                }
                            }
                        }
                        return;
                    }
                    else if (null != Browser && null != Browser.CoreWebView2) {
                        // Success on a real page: WebpageLoaded carries the parsed URI, then the
                        // same one-time popup follow-ups run below.
                        WebpageLoadedEventArgs eventArgs = new WebpageLoadedEventArgs(DocumentTitle, BrowserUrlString, null, true);
                        eventArgs.Uid = Uid;
                        eventArgs.EventFireUrl = uri;
                        AppManager.Instance.Messaging.WebpageLoaded.Publish(eventArgs);
                    }

                    if (true == _setSecurityChangedDeferral && !_isSetInitSecureSite) {
                        _setSecurityChangedDeferral = false;
                        if (null != Browser && null != Browser.CoreWebView2) {
                            await Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Security.enable", "{}");
                        }
                        if (null != EncryptionLevelChanged) {
                            EncryptionLevelChangedEventArgs encryption = new EncryptionLevelChangedEventArgs(WebBrowserEncryptionLevel.Unknown, false);
                            encryption.Url = Browser.Source;
                            EncryptionLevelChanged(this, encryption);
                        }
                    }

                    if (true == _setMouseEventDeferral) {
                        _setMouseEventDeferral = false;
                        if (!GrobalInfo.MouseMiddleClickOpenActive) {
                            string strScript = "(() => {" +
                                               "    document.addEventListener('mousedown', function(e){" +
                                               "        let message = { 'event' : 'mousedown', 'button' : e.button };" +
                                               "        window.chrome.webview.postMessage(message);" +
                                               "    });" +
                                               "    return;" +
                                               "})();";
                            if (null != Browser && null != Browser.CoreWebView2) {
                                await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(strScript);
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// start download.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            // An empty target path cancels the download. Otherwise a deferral holds WebView2 until
            // the body HTML has been read and the file name chosen. ExecuteScriptAsync returns a
            // JSON string, and Trim('"') removes its quotes, so an empty body becomes "".
            if (string.IsNullOrEmpty(e.ResultFilePath)) {
                e.Cancel = true;
                return;
            }

            CoreWebView2Deferral deferral = e.GetDeferral();
            string script = "(() => {" +
                            "    return document.body.innerHTML;" +
                            "})();";
            string strSource = (await Browser.CoreWebView2.ExecuteScriptAsync(script)).Trim('"');
            // The body text is passed as the post state and the rest runs later on the current
            // SynchronizationContext. The using block releases the deferral after ResultFilePath
            // and Handled are set.
            System.Threading.SynchronizationContext.Current.Post((state) =>
            {
                var downloadSource = state as string;

                using (deferral) {
                    try {
                        string fileName = Path.GetFileName(e.ResultFilePath);
                        string fileExt = Path.GetExtension(fileName);
                        logger.WriteInfoLog("Download filename:{0}[{1}]", fileName, Uid);
                        string filePath = Path.Combine(GrobalInfo.DownloadDir, fileName);
                        string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                        int count = 0;
                        // Numbers the name until it is free in DownloadDir. For example, if
                        // "report.pdf" and "report(1).pdf" exist, the file is saved as
                        // "report(2).pdf".
                        while (File.Exists(filePath)) {
                            ++count;
                            fileName = string.Format("{0}({1}){2}", fileNameWithoutExt, count.ToString(), fileExt);
                            filePath = Path.Combine(GrobalInfo.DownloadDir, fileName);
                        }

                        e.ResultFilePath = Path.Combine(GrobalInfo.DownloadDir, fileName);
                        e.Handled = true;

                        DownloadStartedEventArgs eventArgs = new DownloadStartedEventArgs(e.DownloadOperation);
                        eventArgs.FileName = fileName;
                        eventArgs.FilePath = e.ResultFilePath;
                        eventArgs.Uid = Uid;
                        AppManager.Instance.Messaging.DownloadStarted.Publish(eventArgs);
                    }
                    finally {
                        // edge(chromium)では画面単位の Down を行っているが、Browser では URL 単位になっているため対応.
                        // 現状はリンクを開くとダウンロードが発生してページが新規で開く形になってしまう.
                        if (null != Browser) {
                            // When the page that started the download has an empty body or no URL,
                            // the tab is closed with IsDlClose, so opening a download link does
                            // not leave a blank tab behind.
                            if (string.IsNullOrEmpty(downloadSource)
                                || string.IsNullOrEmpty(BrowserUrlString)) {
                                WebpageClosedEventArgs eventArgs = new WebpageClosedEventArgs(Uid);
                                eventArgs.IsDlClose = true;
                                AppManager.Instance.Messaging.WebpageClosed.Publish(eventArgs);
                            }
                        }
                    }
                }
            }, strSource);
        }

        #region zoom

        /// <summary>
        /// ブラウザの表示倍率を変更.
        /// </summary>
        /// <param name="ratio"></param>
        public void SetBrowserZoomRatio(double ratio)
        {
            // Publishes the factor read back from the control after setting it, not the requested
            // ratio. Errors are logged and nothing is published.
            try {
                this.Browser.ZoomFactor = ratio;

                ZoomChangedEventArgs eventArgs = new ZoomChangedEventArgs();
                eventArgs.Uid = Uid;
                eventArgs.ZoomRatio = this.Browser.ZoomFactor;
                AppManager.Instance.Messaging.ZoomChanged.Publish(eventArgs);
            }
            catch (System.Runtime.InteropServices.COMException ex) {
                logger.WriteErrorLog(ex.Message);
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.Message);
            }
        }

        /// <summary>
        /// ブラウザの表示倍率を取得.
        /// </summary>
        public double GetBrowserZoomRatio()
        {
            // Falls back to 1.0 whenever reading fails, because the variable keeps its initial
            // value after a COMException too.
            double zoomFactor = 1.0d;
            try {
                zoomFactor = this.Browser.ZoomFactor;
            }
            catch (System.Runtime.InteropServices.COMException ex) {
                logger.WriteErrorLog(ex.Message);
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.Message);
                zoomFactor = 1.0d;
            }

            return zoomFactor;
        }

        /// <summary>
        /// Raised after Ctrl+0 resets the zoom.
        /// </summary>
        protected virtual void OnBrowserZoomRatioChanged(EventArgs e)
        {
            BrowserZoomRatioChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// StatusText が変更した時
        /// </summary>
        private void CoreWebView2_StatusBarTextChanged(object sender, object e)
        {
            // Publishes the hover status text together with the current URL. Any exception is
            // swallowed so the status update never stops the event.
            try {
                if (null != Browser && null != Browser.CoreWebView2) {
                    StatusTextChangedEventArgs eventArgs = new StatusTextChangedEventArgs();
                    eventArgs.Uid = Uid;
                    eventArgs.StatusText = Browser.CoreWebView2.StatusBarText;
                    eventArgs.Url = BrowserUrlString;
                    AppManager.Instance.Messaging.StatusTextChanged.Publish(eventArgs);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Helper that raises StatusTextChanged with this control as sender.
        /// </summary>
        protected virtual void OnStatusTextChanged(StatusTextChangedEventArgs e)
        {
            StatusTextChanged?.Invoke(this, e);
        }

        /// <summary>
        ///	DocumentTitle が変更した時
        /// </summary>
        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {
            // Only non-empty titles are published. PageUrl comes straight from Source, so unlike
            // BrowserUrlString it includes about:blank. Exceptions are swallowed.
            try {
                if (!string.IsNullOrEmpty(DocumentTitle)) {
                    DocumentTitleChangedEventArgs eventArgs = new DocumentTitleChangedEventArgs();
                    eventArgs.PageUrl = Browser.Source.AbsoluteUri;
                    eventArgs.PageTitle = DocumentTitle;
                    eventArgs.Uid = Uid;
                    AppManager.Instance.Messaging.DocumentTitleChanged.Publish(eventArgs);
                }
            }
            catch {
            }
        }


        /// <summary>
        /// Helper that raises DocumetTitleChanged with this control as sender.
        /// </summary>
        protected virtual void OnDocumentTitleChanged(WebpageLoadedEventArgs e)
        {
            DocumetTitleChanged?.Invoke(this, e);
        }

        private async void ArriveNewPage(string url)
        {
            try {
                if (url != "") {
                    Uri uri;
                    if (!System.Uri.TryCreate(url, UriKind.Absolute, out uri)) {
                        url = "http://" + url;
                    }
                    else {
                        if ((uri.Scheme.ToLower() != "http") && (uri.Scheme.ToLower() != "https")
                            && (uri.Scheme.ToLower() != "about") && (uri.Scheme.ToLower() != "file")
                            && (uri.Scheme.ToLower() != "edge")) {
                            url = url.Replace(uri.Scheme, "");
                        }
                    }
                }
                else {
                    url = "about:blank";
                }

                await WaitInitialized();

                Uri uriNavi = new Uri(url);
                if (null != Browser && null != Browser.CoreWebView2) {
                    Browser.CoreWebView2.Navigate(uriNavi.ToString());
                }
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.ToString());
            }
        }

        /// <summary>
        /// Raised when page script asks to close its window. It sets PrepareClosing and publishes
        /// WebpageClosed, as the close-tab command URL does.
        /// </summary>
        private void CoreWebView2_WindowCloseRequested(object sender, object e)
        {
            if (null != Browser) {
                logger.WriteInfoLog("CoreWebView2_WindowCloseRequested:{0}", Uid);
                PrepareClosing = true;
                WebpageClosedEventArgs eventArgs = new WebpageClosedEventArgs(Uid);
                AppManager.Instance.Messaging.WebpageClosed.Publish(eventArgs);
            }
        }

        /// <summary>
        /// Helper that raises WebPageClosed with this control as sender.
        /// </summary>
        protected virtual void OnWebPageClosed(WebpageEventArgs e)
        {
            WebPageClosed?.Invoke(this, e);
        }

        /// <summary>
        /// async void, so the caller returns before cleanup runs. It waits for full readiness so
        /// that every handler it removes has been attached. The base class is always closed with
        /// true, while isDipose only decides whether the WebView2 control itself is disposed at the
        /// end.
        /// </summary>
        public override async void CloseApp(bool isDipose = true)
        {
            logger.WriteInfoLog("CloseBrowser ST");
            await WaitInitialized();
            logger.WriteInfoLog("wait ok.");

            base.CloseApp(true);

            if (null != m_ScriptInterface) {
                m_ScriptInterface.Dispose();
                m_ScriptInterface = null;
            }

            if (null != Browser) {
                try {
                    if (null != SetFocusWorker) {
                        SetFocusWorker.DoWork -= new DoWorkEventHandler(ViewerFocus_DoWork);
                        SetFocusWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
                        SetFocusWorker = null;
                    }

                    if (null != Browser) {
                        Browser.CoreWebView2InitializationCompleted -= Browser_CoreWebView2InitializationCompleted;
                        Browser.NavigationStarting -= Browser_NavigationStarting;
                        Browser.NavigationCompleted -= Browser_NavigationCompleted;
                        Browser.KeyDown -= Browser_KeyDown;

                        if (null != Browser.CoreWebView2) {
                            logger.WriteInfoLog("CoreWebView2 event remove ST");
                            Browser.CoreWebView2.SourceChanged -= CoreWebView2_SourceChanged;
                            Browser.CoreWebView2.HistoryChanged -= CoreWebView2_HistoryChanged;
                            Browser.CoreWebView2.DocumentTitleChanged -= CoreWebView2_DocumentTitleChanged;
                            Browser.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                            Browser.CoreWebView2.WindowCloseRequested -= CoreWebView2_WindowCloseRequested;
                            Browser.CoreWebView2.DownloadStarting -= CoreWebView2_DownloadStarting;
                            Browser.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
                            Browser.CoreWebView2.ClientCertificateRequested -= CoreWebView2_ClientCertificateRequested;
                            Browser.CoreWebView2.WebResourceResponseReceived -= CoreWebView2_WebResourceResponseReceived;
                            Browser.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                            Browser.CoreWebView2.FaviconChanged -= CoreWebView2_FaviconChanged;
                            if (GrobalInfo.AllowSaveBrowsingData) {
                                Browser.CoreWebView2.BasicAuthenticationRequested -= CoreWebView2_BasicAuthenticationRequested;
                            }
                            Browser.CoreWebView2.StatusBarTextChanged -= CoreWebView2_StatusBarTextChanged;
                            Browser.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                            Browser.ZoomFactorChanged -= Browser_ZoomFactorChanged;

                            // The name must match the one given to AddHostObjectToScript in the
                            // InitializationCompleted handler.
                            Browser.CoreWebView2.RemoveHostObjectFromScript("ssbp");
                            Browser.CoreWebView2.ContextMenuRequested -= CoreWebView2_ContextMenuRequested;
                            logger.WriteInfoLog("CoreWebView2 event remove ED");
                        }

                        try {
                            if (isDipose && null != Browser) {
                                Browser.Dispose();
                            }
                            logger.WriteInfoLog("dispose ok.[{0}]", isDipose.ToString());
                        }
                        catch { }
                    }
                }
                catch (Exception ex) {
                    logger.WriteErrorLog("CloseBrowser Error.[{0}]", ex.Message);
                    logger.WriteErrorLog(ex.ToString());
                }
                finally {
                    logger.WriteInfoLog("CloseBrowser ED");
                }
            }
        }

        /// <summary>
        /// search by browser.
        /// </summary>
        /// <param name="searchText"></param>
        public async void SearchStart(String searchText)
        {
            // Builds the query URL for the chosen engine. Yahoo uses its Japanese site when the UI
            // culture is "ja-JP" or "ja", and any other engine falls back to Google. UrlEncode
            // turns "a b&c" into "a+b%26c". Navigation waits for readiness.
            String url = "";
            SerachEngineType eng = AppManager.Instance.SerachEngine;
            if (eng == SerachEngineType.Bing) {
                url = "https://www.bing.com/search?q=";
            }
            else if (eng == SerachEngineType.Google) {
                url = "https://www.google.com/search?ie=UTF-8&oe=UTF-8&q=";
            }
            else if (eng == SerachEngineType.Yahoo) {
                if (CultureInfo.CurrentUICulture.ToString() == "ja-JP"
                    || CultureInfo.CurrentUICulture.ToString() == "ja") {
                    url = "https://search.yahoo.co.jp/search?ei=UTF-8&p=";
                }
                else {
                    url = "https://search.yahoo.com/search?ei=UTF-8&p=";
                }
            }
            else {
                url = "https://www.google.com/search?ie=UTF-8&oe=UTF-8&q=";
            }

            url += System.Web.HttpUtility.UrlEncode(searchText);
            await WaitInitialized();
            if (null != Browser && null != Browser.CoreWebView2) {
                Browser.CoreWebView2.Navigate(url);
            }
        }

        #region ProxyAuth&Cookies

        /// <summary>
        /// Encrypts the shared user and password, serializes them as JSON in memory, then writes
        /// that text over the file (FileMode.Create truncates it). It returns without writing when
        /// the browser is not ready, even though it uses no browser state.
        /// </summary>
        public void SaveProxyAuthInfo(string path)
        {
            if (null == Browser || null == Browser.CoreWebView2) {
                return;
            }

            using (MemoryStream msw = new MemoryStream()) {
                using (FileStream writer = new FileStream(path, FileMode.Create)) {
                    using (StreamWriter sw = new StreamWriter(writer)) {
                        ProxyAuthInfo input = new ProxyAuthInfo();
                        input.User = SysUtil.EncryptString(ProxyAuth.User, ProxyAuthKey);
                        input.Password = SysUtil.EncryptString(ProxyAuth.Password, ProxyAuthKey);
                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(ProxyAuthInfo));
                        jsonSerializer.WriteObject(msw, input);
                        string json = Encoding.UTF8.GetString(msw.ToArray());
                        sw.Write(json);
                    }
                }
            }
        }

        /// <summary>
        /// Missing file is logged and ignored. Otherwise the JSON is read and both fields are
        /// decrypted into the static ProxyAuth shared by all tabs.
        /// </summary>
        public void RestoreProxyAuthInfo(string path)
        {
            if (null == Browser || null == Browser.CoreWebView2) {
                return;
            }
            if (!File.Exists(path)) {
                logger.WriteInfoLog("Proxy auth info file not found.[{0}][{1}]", path, Uid);
                return;
            }

            using (FileStream reader = new FileStream(path, FileMode.Open)) {
                ProxyAuthInfo input = new ProxyAuthInfo();

                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(ProxyAuthInfo));
                input = (ProxyAuthInfo)jsonSerializer.ReadObject(reader);

                ProxyAuth.User = SysUtil.DecryptString(input.User, ProxyAuthKey);
                ProxyAuth.Password = SysUtil.DecryptString(input.Password, ProxyAuthKey);
            }
        }

        /// <summary>
        /// Removes the file and clears the shared credentials, so the next proxy challenge prompts.
        /// </summary>
        public void ClearProxyAuthInfo()
        {
            if (File.Exists(ProxyAuthFile)) {
                File.Delete(ProxyAuthFile);
            }
            ProxyAuth.User = null;
            ProxyAuth.Password = null;
        }


        /// <summary>
        /// Same as the overload taking a path, writing to CookiesFile. Only persistent cookies are
        /// kept, and Expires is stored with DateTime.ToBinary. No cookies at all deletes the file,
        /// while only session cookies write an empty array.
        /// </summary>
        public async void SaveBrowserCookies()
        {
            if (null == Browser || null == Browser.CoreWebView2 || null == Browser.CoreWebView2.CookieManager) {
                return;
            }

            string path = CookiesFile;
            List<CoreWebView2Cookie> cookieList = await Browser.CoreWebView2.CookieManager.GetCookiesAsync(null);
            if (cookieList.Count == 0) {
                logger.WriteInfoLog("Cookie not found.[{0}][{1}]", cookieList.Count, Uid);
                if (File.Exists(path)) {
                    File.Delete(path);
                }
                return;
            }

            List<BrowserCookies> cookies = new List<BrowserCookies>();
            foreach (var item in cookieList) {
                BrowserCookies cookie = new BrowserCookies() {
                    Domain = item.Domain,
                    Expires = item.Expires.ToBinary(),
                    IsHttpOnly = item.IsHttpOnly,
                    IsSecure = item.IsSecure,
                    IsSession = item.IsSession,
                    Name = item.Name,
                    Path = item.Path,
                    SameSite = (int)item.SameSite,
                    Value = item.Value
                };
                if (!cookie.IsSession) {
                    cookies.Add(cookie);
                }
            }
            using (MemoryStream msw = new MemoryStream()) {
                using (FileStream writer = new FileStream(path, FileMode.Create)) {
                    using (StreamWriter sw = new StreamWriter(writer)) {
                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<BrowserCookies>));
                        jsonSerializer.WriteObject(msw, cookies);
                        string json = Encoding.UTF8.GetString(msw.ToArray());
                        sw.Write(json);
                    }
                }
            }
        }

        /// <summary>
        /// Saves to the given path. It is async void, so the file is written after the cookie query
        /// completes, not before the call returns.
        /// </summary>
        public async void SaveBrowserCookies(string path)
        {
            if (null == Browser || null == Browser.CoreWebView2 || null == Browser.CoreWebView2.CookieManager) {
                return;
            }

            List<CoreWebView2Cookie> cookieList = await Browser.CoreWebView2.CookieManager.GetCookiesAsync(null);
            if (cookieList.Count == 0) {
                logger.WriteInfoLog("Cookie not found.[{0}][{1}]", cookieList.Count, Uid);
                if (File.Exists(path)) {
                    File.Delete(path);
                }
                return;
            }

            List<BrowserCookies> cookies = new List<BrowserCookies>();
            foreach (var item in cookieList) {
                BrowserCookies cookie = new BrowserCookies() {
                    Domain = item.Domain,
                    Expires = item.Expires.ToBinary(),
                    IsHttpOnly = item.IsHttpOnly,
                    IsSecure = item.IsSecure,
                    IsSession = item.IsSession,
                    Name = item.Name,
                    Path = item.Path,
                    SameSite = (int)item.SameSite,
                    Value = item.Value
                };
                if (!cookie.IsSession) {
                    cookies.Add(cookie);
                }
            }
            using (MemoryStream msw = new MemoryStream()) {
                using (FileStream writer = new FileStream(path, FileMode.Create)) {
                    using (StreamWriter sw = new StreamWriter(writer)) {
                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<BrowserCookies>));
                        jsonSerializer.WriteObject(msw, cookies);
                        string json = Encoding.UTF8.GetString(msw.ToArray());
                        sw.Write(json);
                    }
                }
            }
        }

        /// <summary>
        /// Recreates each saved cookie through CreateCookie and copies its flags. SameSite is cast
        /// back from the stored int and Expires is decoded with FromBinary. A cookie that fails is
        /// logged and skipped, so the rest are still restored.
        /// </summary>
        public void RestoreBrowserCookies(string path)
        {
            if (null == Browser || null == Browser.CoreWebView2 || null == Browser.CoreWebView2.CookieManager) {
                return;
            }
            if (!File.Exists(path)) {
                logger.WriteInfoLog("Cookie file not found.[{0}][{1}]", path, Uid);
                return;
            }

            List<BrowserCookies> cookies = new List<BrowserCookies>();
            using (FileStream reader = new FileStream(path, FileMode.Open)) {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<BrowserCookies>));
                cookies = (List<BrowserCookies>)jsonSerializer.ReadObject(reader);
            }
            foreach (var oldCookie in cookies) {
                try {
                    var cookie = Browser.CoreWebView2.CookieManager.CreateCookie(oldCookie.Name, oldCookie.Value, oldCookie.Domain, oldCookie.Path);
                    cookie.IsHttpOnly = oldCookie.IsHttpOnly;
                    cookie.IsSecure = oldCookie.IsSecure;
                    cookie.SameSite = (CoreWebView2CookieSameSiteKind)oldCookie.SameSite;
                    cookie.Expires = DateTime.FromBinary(oldCookie.Expires);
                    Browser.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
                }
                catch(Exception ex) {
                    logger.WriteErrorLog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes every cookie in the profile and removes the saved file.
        /// </summary>
        public void ClearBrowserCookies()
        {
            if (null != Browser && null != Browser.CoreWebView2 && null != Browser.CoreWebView2.CookieManager) {
                Browser.CoreWebView2.CookieManager.DeleteAllCookies();
            }
            if (File.Exists(CookiesFile)) {
                File.Delete(CookiesFile);
            }
        }

        #endregion


        /// <summary>
        /// Calls made while the worker is busy are dropped, so a quick burst of focus requests sets
        /// focus only once.
        /// </summary>
        public void SetViewerFocus()
        {
            if (null != SetFocusWorker && !SetFocusWorker.IsBusy) {
                SetFocusWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread and only waits about 50 ms, delaying the focus change.
        /// </summary>
        private void ViewerFocus_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                System.Threading.Thread.Sleep(50);
            }
            catch { }
        }

        /// <summary>
        /// BackgroundWorker raises this on the context that started it, here the UI thread. It
        /// focuses the Chromium widget when that handle was found.
        /// </summary>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try {
                if (null != Browser && IntPtr.Zero != ChromeWidgetWindow) {
                    SetFocus(ChromeWidgetWindow);
                }
            }
            catch(Exception ex) {
                logger.WriteWarnLog(ex.Message);
                logger.WriteWarnLog(ex.StackTrace);
            }
        }

        #region key handler

        /// <summary>
        /// Opens WebView2's print dialog. It does nothing before CoreWebView2 exists.
        /// </summary>
        public void PrintWebPage()
        {
            if (null == Browser || null == Browser.CoreWebView2) {
                return;
            }
            Browser.CoreWebView2.ShowPrintUI();
        }

        /// <summary>
        /// Builds Ctrl down, F down, F up, Ctrl up (0x11 is VK_CONTROL, 0x46 the F key), focuses
        /// the Chromium widget and injects the four events, so the browser opens its own find bar.
        /// Releases come in reverse order so Ctrl is held while F is pressed.
        /// </summary>
        public void ShowFindDialog()
        {
            Input[] inputs = new Input[4];

            // Ctrl
            inputs[0] = new Input();
            inputs[0].Type = INPUT_KEYBOARD;
            inputs[0].ui.Keyboard.VirtualKey = 0x11;
            inputs[0].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(0x11, MAPVK_VK_TO_VSC);
            inputs[0].ui.Keyboard.Flags = 0;
            inputs[0].ui.Keyboard.Time = 0;
            inputs[0].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            // F
            inputs[1] = new Input();
            inputs[1].Type = INPUT_KEYBOARD;
            inputs[1].ui.Keyboard.VirtualKey = 0x46;
            inputs[1].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(0x46, MAPVK_VK_TO_VSC);
            inputs[1].ui.Keyboard.Flags = 0;
            inputs[1].ui.Keyboard.Time = 0;
            inputs[1].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            // F UP
            inputs[2] = new Input();
            inputs[2].Type = INPUT_KEYBOARD;
            inputs[2].ui.Keyboard.VirtualKey = 0x46;
            inputs[2].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(0x46, MAPVK_VK_TO_VSC);
            inputs[2].ui.Keyboard.Flags = KEYEVENTF_KEYUP;
            inputs[2].ui.Keyboard.Time = 0;
            inputs[2].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            // Ctrl UP
            inputs[3] = new Input();
            inputs[3].Type = INPUT_KEYBOARD;
            inputs[3].ui.Keyboard.VirtualKey = 0x11;
            inputs[3].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(0x11, MAPVK_VK_TO_VSC);
            inputs[3].ui.Keyboard.Flags = KEYEVENTF_KEYUP;
            inputs[3].ui.Keyboard.Time = 0;
            inputs[3].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            System.Threading.Thread.Sleep(10);
            SetFocus(ChromeWidgetWindow);
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(inputs[0]));
        }

        // isZoomup == true: zoom up, isZoomup == false: zoome down
        public void ChangeZoomRatio(bool isZoomup)
        {
            // 0xBB is VK_OEM_PLUS and 0xBD VK_OEM_MINUS. The injected Ctrl+plus or Ctrl+minus
            // makes the browser change zoom itself, which then raises ZoomFactorChanged.
            ushort arrowKey = 0xBB;
            if (false == isZoomup) {
                arrowKey = 0xBD;
            }

            Input[] inputs = new Input[4];

            // Ctrl
            inputs[0] = new Input();
            inputs[0].Type = INPUT_KEYBOARD;
            inputs[0].ui.Keyboard.VirtualKey = 0x11;
            inputs[0].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(0x11, MAPVK_VK_TO_VSC);
            inputs[0].ui.Keyboard.Flags = 0;
            inputs[0].ui.Keyboard.Time = 0;
            inputs[0].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            inputs[1] = new Input();
            inputs[1].Type = INPUT_KEYBOARD;
            inputs[1].ui.Keyboard.VirtualKey = arrowKey;
            inputs[1].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(arrowKey, MAPVK_VK_TO_VSC);
            inputs[1].ui.Keyboard.Flags = 0;
            inputs[1].ui.Keyboard.Time = 0;
            inputs[1].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            inputs[2] = new Input();
            inputs[2].Type = INPUT_KEYBOARD;
            inputs[2].ui.Keyboard.VirtualKey = arrowKey;
            inputs[2].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(arrowKey, MAPVK_VK_TO_VSC);
            inputs[2].ui.Keyboard.Flags = KEYEVENTF_KEYUP;
            inputs[2].ui.Keyboard.Time = 0;
            inputs[2].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            // Ctrl UP
            inputs[3] = new Input();
            inputs[3].Type = INPUT_KEYBOARD;
            inputs[3].ui.Keyboard.VirtualKey = 0x11;
            inputs[3].ui.Keyboard.ScanCode = (ushort)MapVirtualKey(0x11, MAPVK_VK_TO_VSC);
            inputs[3].ui.Keyboard.Flags = KEYEVENTF_KEYUP;
            inputs[3].ui.Keyboard.Time = 0;
            inputs[3].ui.Keyboard.ExtraInfo = IntPtr.Zero;

            System.Threading.Thread.Sleep(10);
            SetFocus(ChromeWidgetWindow);
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(inputs[0]));
        }

        /// <summary>
        /// Decodes the stored base64 certificate and shows the Windows certificate dialog owned by
        /// the browser window. It does nothing when no certificate was stored.
        /// </summary>
        public void ShowCertificateDialog()
        {
            if (Certificate != null) {
                X509Certificate2UI.DisplayCertificate(new X509Certificate2(Convert.FromBase64String(Certificate)), Browser.Handle);
            }

        }

        #endregion key handler

        /// <summary>
        /// セキュリティ状態が変更した時に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecurityStateChanged_DevToolsProtocolEventReceived(object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
        {
            // Each event replaces the stored state and clears Certificate. "secure" and
            // "insecure-broken" keep the first certificate when one is present. For those two
            // states and "insecure", _isSetInitSecureSite copies the popup flag. Other states,
            // such as "neutral", leave that flag as it was. The parsed state is always published.
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(SecurityInfo));
            SecurityCertInfo = null;
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(e.ParameterObjectAsJson))) {
                SecurityCertInfo = (SecurityInfo)jsonSerializer.ReadObject(stream);
            }

            Certificate = null;
            if (string.Compare(SecurityCertInfo.visibleSecurityState.securityState, "secure", true) == 0) {
                if (null != SecurityCertInfo.visibleSecurityState.certificateSecurityState
                    && SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificate.Length != 0
                    && 0 < SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificate[0].Length) {
                    Certificate = SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificate[0];
                }
                _isSetInitSecureSite = _setSecurityChangedDeferral;
            }
            else if (string.Compare(SecurityCertInfo.visibleSecurityState.securityState, "insecure", true) == 0) {
                _isSetInitSecureSite = _setSecurityChangedDeferral;
            }
            else if (string.Compare(SecurityCertInfo.visibleSecurityState.securityState, "insecure-broken", true) == 0) {
                if (null != SecurityCertInfo.visibleSecurityState.certificateSecurityState
                    && SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificate.Length != 0
                    && 0 < SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificate[0].Length) {
                    Certificate = SecurityCertInfo.visibleSecurityState.certificateSecurityState.certificate[0];
                }
                _isSetInitSecureSite = _setSecurityChangedDeferral;
            }

            SecurityStateChangedEventArgs eventArgs = new SecurityStateChangedEventArgs();
            eventArgs.Uid = Uid;
            eventArgs.Url = BrowserUrlString;
            eventArgs.SecurityCertInfo = SecurityCertInfo;
            AppManager.Instance.Messaging.SecurityStateChanged.Publish(eventArgs);
        }

        /// <summary>
        /// Polls every 100 ms with no time limit, so it keeps waiting until both initialization
        /// flags are set.
        /// </summary>
        private async Task WaitInitialized()
        {
            while (!IsWebview2Initialized) {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Passes a host window move on to the WebView2 controller. It does nothing when the
        /// controller could not be obtained, and errors are logged.
        /// </summary>
        public void NotifyLocationChanged()
        {
            try {
                if (null != m_CoreWebView2Controller) {
                    m_CoreWebView2Controller.NotifyParentWindowPositionChanged();
                }
            }
            catch (System.Runtime.InteropServices.COMException ex) {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
            catch (Exception ex) {
                logger.WriteErrorLog(ex.Message);
                logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// 戻る / 進む の履歴一覧を取得.
        /// </summary>
        /// <param name="isBack"></param>
        public async Task<ObservableCollection<TravelLogDataViewModel>> GetHistory(bool isBack)
        {
            // Asks DevTools for the navigation history. The back list runs from CurrentIndex-1
            // down to 0, nearest first, and the forward list runs from CurrentIndex+1 upward. For
            // entries A, B, C, D with current index 2, back gives [B, A] and forward gives [D].
            // Empty titles fall back to the URL, and parse errors leave the list as built so far.
            ObservableCollection<TravelLogDataViewModel> list = new ObservableCollection<TravelLogDataViewModel>();
            string historyJson = await Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.getNavigationHistory", "{}");
            if (string.IsNullOrEmpty(historyJson)) {
                return list;
            }

            try {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Webview2HistoryData));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(historyJson))) {
                    Webview2HistoryData history = (Webview2HistoryData)jsonSerializer.ReadObject(stream);
                    if (null == history.Entries || history.Entries.Length == 0) {
                        return list;
                    }

                    if (isBack) {
                        for (int i = history.CurrentIndex - 1; i >= 0; i--) {
                            string header = history.Entries[i].Title;
                            if (string.IsNullOrEmpty(header)) {
                                header = history.Entries[i].Url;
                            }
                            TravelLogDataViewModel item = new TravelLogDataViewModel();
                            item.Header = header;
                            item.SiteUrl = history.Entries[i].Url;
                            item.NavigationId = history.Entries[i].Id;
                            list.Add(item);
                        }
                    }
                    else {
                        for (int i = history.CurrentIndex + 1; i < history.Entries.Length; i++) {
                            string header = history.Entries[i].Title;
                            if (string.IsNullOrEmpty(header)) {
                                header = history.Entries[i].Url;
                            }
                            TravelLogDataViewModel item = new TravelLogDataViewModel();
                            item.Header = header;
                            item.SiteUrl = history.Entries[i].Url;
                            item.NavigationId = history.Entries[i].Id;
                            list.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex) {
                logger.WriteWarnLog(ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Navigates to the entry id taken from GetHistory. The parameter is built as JSON, for
        /// example 42 gives {"entryId":42}.
        /// </summary>
        public async Task GoHistoryEntry(int navigateId)
        {
            string param = "{\"entryId\":" + navigateId.ToString() + "}";
            await Browser.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.navigateToHistoryEntry", param);
        }

        /// <summary>
        /// Proxy login states. Sending stored or dialog credentials sets Processing.
        /// NavigationCompleted then moves Processing to Success, any state to Required on a
        /// proxy-auth error, and Canceled back to NotAuthed.
        /// </summary>
        private enum BasicAuthStatus
        {
            /// <summary>
            /// 認証中でない可能性が高い.
            /// </summary>
            NotAuthed = 0,

            /// <summary>
            /// 認証に成功した可能性が高い.
            /// </summary>
            Success,

            /// <summary>
            /// 認証が要求されている可能性が高い.
            /// </summary>
            Required,

            /// <summary>
            /// 認証中（ダイアログ入力したが、処理が終わっていない）.
            /// </summary>
            Processing,

            /// <summary>
            /// 認証中に、Cancel が選択された.
            /// </summary>
            Canceled,
        }
        /// <summary>
        /// Static, so every tab shares one proxy login state, one restore flag and one credential
        /// pair.
        /// </summary>
        private static BasicAuthStatus ProxyAuthStatus = BasicAuthStatus.NotAuthed;
        private static bool RestoredBrowserData = false;
        private static ProxyAuthInfo ProxyAuth = new ProxyAuthInfo();

        /// <summary>
        /// Shape of the mousedown message posted by the injected script. ExtensionData keeps any
        /// members not mapped here.
        /// </summary>
        [DataContract]
        public class MouseEvent : IExtensibleDataObject
        {
            [DataMember(Name = "event")]
            public string Event { get; set; }

            [DataMember(Name = "button")]
            public string Button { get; set; }

            public ExtensionDataObject ExtensionData { get; set; }
        }

        /// <summary>
        /// Maps JSON with "favicons" and "touchIcons" arrays, each item carrying "url" and "sizes".
        /// Unknown members are kept in ExtensionData.
        /// </summary>
        [DataContract]
        public class FaviconInfo : IExtensibleDataObject
        {
            [DataMember(Name = "favicons")]
            public Icons[] Favicons { get; set; }
            [DataMember(Name = "touchIcons")]
            public Icons[] TouchIcons { get; set; }
            [DataContract]
            public class Icons : IExtensibleDataObject
            {
                [DataMember(Name = "url")]
                public string Url { get; set; }
                [DataMember(Name = "sizes")]
                public string Sizes { get; set; }

                public ExtensionDataObject ExtensionData { get; set; }
            }

            public ExtensionDataObject ExtensionData { get; set; }
        }
    }
}
