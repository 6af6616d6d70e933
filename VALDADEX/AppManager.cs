/*
 * Coordinates a tabbed browser application from one shared instance. It subscribes to the
 * MessagingCenter events raised by browser tabs and routes each one to the view model of the
 * window that owns it. To find that window, it matches the event's Uid against the tabs of every
 * registered BrowserWindow. It keeps an observable download list, publishes combined progress from
 * a 500 ms timer, and holds back disposal of tabs whose downloads are still running. Quitting is
 * staged: each window is prepared in turn through QuitPrepared events before Shutdown. A
 * background loop on a named pipe turns received text into a forced quit or a new tab.
 */
using ABSG_CORE3;
using CsCore;
using Dragablz;
using Prism.Commands;
using Prism.Regions;
using VALDADEX.Event;
using VALDADEX.Resources;
using VALDADEX.ViewModels;
using VALDADEX.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace VALDADEX
{
    public class AppManager
    {
        /// <summary>
        /// Guards DelayCloseBrowserList. It is taken when a browser is deferred in TabClosed or
        /// RemoveWindow, and again when DownloadCompleted or DownloadCanceled releases a deferred
        /// browser.
        /// </summary>
        private static object DelayCloseWindowLock = new object();

        /// <summary>
        /// Public, so code outside this class can serialise access to DownloadItemList with the
        /// same monitor used by DownloadStarted, DownloadCompleted, DownloadCanceled and
        /// CheckFileIsDownloading.
        /// </summary>
        public static object DownloadListLock = new object();

        /// <summary>
        /// Guards WindowList in the lookup helpers, AddWindow, RemoveWindow, GetActiveWindow,
        /// GetBrowserWindow, GetWindowCount and the fallback paths that read WindowList[0].
        /// </summary>
        private static object WindowListLock = new object();

        /// <summary>
        /// Taken only around dequeuing and starting the next window in the QuitPrepared handler.
        /// </summary>
        private static object WindowQueueLock = new object();

        /// <summary>
        /// Taken only by RemoveDeletedFile.
        /// </summary>
        private static object DownloadItemLock = new object();

        /// <summary>
        /// ダウンロードアイコン状態：通常
        /// </summary>
        public static int DL_STATE_NORMAL = 0;
        /// <summary>
        /// ダウンロードアイコン状態：ダウンロード中
        /// </summary>
        public static int DL_STATE_PROGRESS = 1;
        /// <summary>
        /// ダウンロードアイコン状態：ダウンロード完了
        /// </summary>
        public static int DL_STATE_COMPLETE = 2;
        /// <summary>
        /// ダウンロードアイコン状態：なし
        /// </summary>
        public static int DL_STATE_NONE = 3;
        /// <summary>
        /// ダウンロードアイコン状態：リセット
        /// </summary>
        public static int DL_STATE_RESET = 4;
        public static string SSB_ASSOCIATIONS_ID = "SecureBrowserHTML";
        public static string SETTINGS_DEFAULTAPPS = "ms-settings:defaultapps";
        // SSBシングルトンインスタンス
        private static Lazy<AppManager> _instance = new(() => new AppManager(), true);
        /// <summary>
        /// The Lazy was created with isThreadSafe true, so concurrent first callers all receive one
        /// object. That first access also runs the constructor, which subscribes every handler and
        /// starts the pipe server task.
        /// </summary>
        public static AppManager Instance => _instance.Value;

        private CsCore.OneGateWebAPI _OneGateAPI = new CsCore.OneGateWebAPI();

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread. It
        /// stays idle until the first accepted download and is stopped again when no item is
        /// downloading.
        /// </summary>
        private System.Timers.Timer DownloadProgressTimer = new System.Timers.Timer();

        /// <summary>
        /// Set by the first OpenNewTab that builds a window without a source window. Until then,
        /// new windows are not cascaded. Afterwards, the saved placement is never applied again.
        /// </summary>
        private bool IsInitialized = false;

        /// <summary>
        /// These three values are captured from the first window, inside its SourceInitialized
        /// handler, right after the saved placement has been applied.
        /// </summary>
        private double InitialWidth = 0;

        private double InitialHeight = 0;

        private WindowState InitialWindowState = WindowState.Normal;

        /// <summary>
        /// Stored when quitting is first requested, so the later QuitApplication(ExitCode) call,
        /// made after every window is prepared, shuts down with that code.
        /// </summary>
        private int ExitCode;

        /// <summary>
        /// The current pipe server. StartNpss replaces it on every pass of its loop. StopNpss
        /// disposes it and sets it to null, which ends the loop.
        /// </summary>
        private NamedPipeServerStream m_Npss;

        /// <summary>
        /// ロガー
        /// </summary>
        public CsCore.Logger Logger { private set; get; }

        /// <summary>
        /// OneGateWebAPI
        /// </summary>
        public OneGateWebAPI OneGateAPI
        { get { return this._OneGateAPI; } }
        /// <summary>
        /// メッセージ情報
        /// </summary>
        public MessagingCenter Messaging { private set; get; }

        public IRegionManager AppRegionManager { get; set; }

        /// <summary>
        /// アプリケーションオプション
        /// </summary>
        public CsCore.Options AppOption { get; set; }
        /// <summary>
        /// ブラウザウィンドウリスト
        /// </summary>
        private List<BrowserWindow> WindowList = new List<BrowserWindow>();

        public List<Microsoft.Web.WebView2.Core.CoreWebView2Cookie> m_CookieList { get; set; }

        /// <summary>
        /// Holds one of the DL_STATE_* values. It is written by the download handlers and the
        /// timer, and copied into each published DownloadProgressCangedEventArgs.
        /// </summary>
        public int DownloadStatus = DL_STATE_NONE;

        /// <summary>
        /// Newest first, because DownloadStarted inserts at index 0. Finished entries stay in the
        /// list. Only DownloadCanceled and RemoveDeletedFile remove items.
        /// </summary>
        public ObservableCollection<DownloadItemViewModel> DownloadItemList;
        /// <summary>
        /// 遅延クローズ用バツファ
        /// </summary>
        private Dictionary<string, BrowserControl> DelayCloseBrowserList = new Dictionary<string, BrowserControl>();

        /// <summary>
        /// アイコンキャッシュ
        /// </summary>
        public Dictionary<string, ImageSource> IconCacheDic { get; set; } = new Dictionary<string, ImageSource>();

        /// <summary>
        /// 検索エンジンタイプ
        /// </summary>
        public SerachEngineType SerachEngine
        { get; set; }

        /// <summary>
        /// サーバー接続情報
        /// cms認証クッキーチェック時の接続先をポイントする
        /// </summary>
        public CsCore.ConnectionInfo ConnectInfo
        {
            // Returns null instead of throwing while AppOption is unassigned, so callers must
            // expect null before options are loaded.
            get
            {
                if (this.AppOption != null)
                {
                    return AppOption.ConnectionInfo;
                }
                return null;
            }
        }

        /// <summary>
        /// ユーザー情報
        /// </summary>
        public OneGateUserInfo UserInfo
        {
            // Follows the same null-while-unset rule as ConnectInfo.
            get
            {
                if (this.AppOption != null)
                {
                    return AppOption.UserInfo;
                }
                return null;
            }
        }

        /// <summary>
        /// 証明証情報
        /// </summary>
        public CsCore.CertificateInfo CsertInfo
        {
            get
            {
                if (this.AppOption != null)
                {
                    return AppOption.CertificateInfo;
                }
                return null;

            }
        }

        // テナントUrl
        public string TenantWELRITRAUrl { get; set; }

        /// <summary>
        /// ホームUrl
        /// </summary>
        public string HomeWELRITRAUrl
        {
            get
            {
                // An unset option or an empty HomeUrl gives an empty string, never null.
                // WebpageClosed uses this value as the URL of a replacement tab.
                if (this.AppOption != null && !String.IsNullOrEmpty(this.AppOption.HomeUrl))
                {
                    return this.AppOption.HomeUrl;
                }
                return "";
            }
        }

        /// <summary>
        /// 拡大/縮小率
        /// </summary>
        public double BrowserDefaultZoomRatio { get; set; }

        /// <summary>
        /// ファイルブラウザウィンドウ
        /// </summary>
        private VALDADEX.Views.FileBrowseWindow FileBrowseWindow;

        /// <summary>
        /// FileSelected acts only while this is non-null. It then closes the window, disposes its
        /// view model and clears the reference.
        /// </summary>
        public Views.FileBrowseWindow FileSelectWindow { get; set; }

        /// <summary>
        /// Replaced only when a FileSelected event reports a positive WindowResult. A negative
        /// result leaves the previous list untouched.
        /// </summary>
        public List<FileDirectoryViewModel> SelectedFileList { get; set; }

        /// <summary>
        /// Once true, QuitApplication skips the confirmation and shuts down. It is set by a
        /// forced-logout exit code, by the service-restart pipe message, or when the last queued
        /// window finishes quit preparation.
        /// </summary>
        public bool IsAppClosing
        { get; private set; }

        /// <summary>
        /// Field initialisers run before this body, including ViewerAllowExtList declared at the
        /// end of the class, so that list already exists when extensions are added below.
        /// </summary>
        public AppManager()
        {
            // メッセージ
            Messaging = MessagingCenter.Instance;

            Logger = CsCore.Logger.Instance;

            // cookieリスト
            this.m_CookieList = new List<Microsoft.Web.WebView2.Core.CoreWebView2Cookie>();

            // ダウンロードリスト
            this.DownloadItemList = new ObservableCollection<DownloadItemViewModel>();

            // 権限初期化
            GrobalSettingInfo.GetInstance().AllowSaveBrowsingData = true;

            //　SSB内部イベント設定
            this.Messaging.OpenNewTab.Subscribe(OpenNewTab);
            // Each handler casts its payload to the EventArgs type it expects and returns without
            // action when the cast yields null.
            this.Messaging.DocumentTitleChanged.Subscribe(DocumentTitleChanged);
            this.Messaging.WebpageLoading.Subscribe(WebpageLoading);
            this.Messaging.WebpageLoaded.Subscribe(WebpageLoaded);
            this.Messaging.GetFaviconCompleted.Subscribe(GetFaviconCompleted);
            this.Messaging.GetTouchIconCompleted.Subscribe(GetTouchIconCompleted);
            this.Messaging.SourceChanged.Subscribe(SourceChanged);
            this.Messaging.WebpageClosed.Subscribe(WebpageClosed);
            this.Messaging.StatusTextChanged.Subscribe(StatusTextChanged);
            this.Messaging.BrowserKeyDown.Subscribe(BrowserKeyDown);
            this.Messaging.TabClosed.Subscribe(TabClosed);
            this.Messaging.DownloadStarted.Subscribe(DownloadStarted);
            this.Messaging.DownloadCompleted.Subscribe(DownloadCompleted);
            this.Messaging.DownloadCanceled.Subscribe(DownloadCanceled);
            this.Messaging.OpenFileBrowseList.Subscribe(OpenFileBrowseList);
            this.Messaging.OpenLocalFile.Subscribe(OpenLocalFile);
            this.Messaging.ResetDownloadIcon.Subscribe(ResetDownloadIcon);
            this.Messaging.FileSelected.Subscribe(FileSelected);
            this.Messaging.ClosingPrepared.Subscribe(ClosingPrepared);
            this.Messaging.QuitPrepared.Subscribe(QuitPrepared);

            this.Messaging.HistoryChanged.Subscribe(HistoryChanged);

            // ダウンロードタイマーイベント設定
            DownloadProgressTimer.AutoReset = true;
            // With a 500 ms interval and AutoReset, progress is recalculated twice a second while
            // the timer is enabled. Enabled false keeps it idle until DownloadStarted switches it
            // on.
            DownloadProgressTimer.Enabled = false;
            DownloadProgressTimer.Interval = 500;
            DownloadProgressTimer.Elapsed += new System.Timers.ElapsedEventHandler(DownloadProgressTimer_Elapsed);

            // Entries are lowercase with a leading dot, matching Path.GetExtension after ToLower
            // in OpenLocalFile. Being listed here is not enough to open a file: OpenLocalFile also
            // excludes the office, tif/tiff, xdw, xct and xbd entries.
            ViewerAllowExtList.Add(".doc");
            ViewerAllowExtList.Add(".docx");
            ViewerAllowExtList.Add(".xls");
            ViewerAllowExtList.Add(".xlsx");
            ViewerAllowExtList.Add(".ppt");
            ViewerAllowExtList.Add(".pptx");
            ViewerAllowExtList.Add(".pdf");
            ViewerAllowExtList.Add(".png");
            ViewerAllowExtList.Add(".gif");
            ViewerAllowExtList.Add(".jpeg");
            ViewerAllowExtList.Add(".jpg");
            ViewerAllowExtList.Add(".bmp");
            ViewerAllowExtList.Add(".html");
            ViewerAllowExtList.Add(".htm");
            ViewerAllowExtList.Add(".shtml");
            ViewerAllowExtList.Add(".phtml");
            ViewerAllowExtList.Add(".xml");
            ViewerAllowExtList.Add(".zip");
            ViewerAllowExtList.Add(".txt");
            ViewerAllowExtList.Add(".csv");
            ViewerAllowExtList.Add(".log");

            ViewerAllowExtList.Add(".jps");
            ViewerAllowExtList.Add(".jpe");
            ViewerAllowExtList.Add(".tif");
            ViewerAllowExtList.Add(".tiff");
            ViewerAllowExtList.Add(".xct");
            ViewerAllowExtList.Add(".xbd");
            ViewerAllowExtList.Add(".xdw");

            // The stored integer is cast straight to SerachEngineType. A C# enum cast does not
            // validate, so a number outside the defined members still converts.
            this.SerachEngine = (SerachEngineType)Properties.Settings.Default.SerrchEngine;

            // Read once here at construction, so later changes to the setting are not reflected in
            // this property.
            this.BrowserDefaultZoomRatio = Properties.Settings.Default.BrowserZoomRatio;

            // NamedPipeServerStream作成
            Task.Run(() =>
            {
                // StartNpss blocks in an endless loop, so it runs on a thread-pool task. The task
                // is not awaited, and the constructor returns at once.
                this.StartNpss();

            }).ConfigureAwait(false);

        }

        /// <summary>
        /// タブ生成イベントトリガー処理
        /// </summary>
        /// <param name="parameter"></param>
        private void OpenNewTab(object parameter)
        {
            // Takes one of two paths: a new top-level window, or a tab in an existing window. For
            // a new window, e.Uid names a browser tab in the source window. For the same-window
            // path, it names a browser when IsCreatedByNewWindowEvent is set, and a window
            // otherwise.
            var e = parameter as OpenNewTabEventArgs;
            if (e == null)
            {
                return;
            }

            // 新しいウィンドウにタブを生成
            if (e.IsOpenNewWindow)
            {
                // The view model receives the window's own Uid, so later lookups by window Uid
                // reach this window.
                var browser = new BrowserWindow();
                var browserWindowViewModel = new BrowserWindowViewModel(false);
                browser.DataContext = browserWindowViewModel;
                browserWindowViewModel.Uid = browser.Uid;

                bool isExists = false;

                // 既存ウィンドウからの生成
                var sourceWindow = this.FindBrowserWindowFromBrowser(e.Uid);
                // A match means a tab in an existing window made the request, so that window's
                // size and position seed the new one.
                if (sourceWindow != null)
                {
                    isExists = true;
                    // 新ウィンドウの位置とサイズを調整する
                    if (IsInitialized)
                    {
                        // Cascades the new window by 15 px. Example: a source at Top 100, Left 200
                        // gives 115, 215. With a work area 800 high and a source Top of 750, 765 +
                        // 45 = 810 exceeds 800, so Top stays 750. The same test on width decides
                        // Left.
                        double newWinTop = sourceWindow.Top + 15;
                        double newWinLeft = sourceWindow.Left + 15;

                        if (newWinTop + 45 > SystemParameters.WorkArea.Height)
                        {
                            newWinTop = sourceWindow.Top;

                        }

                        if (newWinLeft + 45 > SystemParameters.WorkArea.Width)
                        {
                            newWinLeft = sourceWindow.Left;

                        }

                        browser.Top = newWinTop;
                        browser.Left = newWinLeft;
                        browser.Width = sourceWindow.Width;
                        browser.Height = sourceWindow.Height;
                        // Manual makes WPF keep the Top and Left set above instead of choosing its
                        // own startup location.
                        browser.WindowStartupLocation = WindowStartupLocation.Manual;
                    }

                }
                else
                {
                    // ブラウザ起動時の場合、前回の位置を保持する
                    if (!IsInitialized)
                    {
                        // Reached only by the first window that has no source, so the saved
                        // placement is restored at most once per process.
                        IsInitialized = true;

                        if (!String.IsNullOrEmpty(Properties.Settings.Default.WindowPlace))
                        {
                            // Attached before Show because SourceInitialized fires when the window
                            // handle is created during Show. The saved placement is applied then,
                            // and the resulting size and state are recorded.
                            browser.SourceInitialized += (sender, e) =>
                            {
                                WindowPlacement.SetWindowPosition(Properties.Settings.Default.WindowPlace, browser);
                                InitialWidth = browser.Width;
                                InitialHeight = browser.Height;
                                InitialWindowState = browser.WindowState;
                            };
                        }
                    }
                }

                // Show runs before browser_OpenNewTab, so the tab is created in a window that
                // already exists. Afterwards, e.Uid is overwritten with the new window's Uid for
                // whoever raised the event.
                browser.Show();

                browserWindowViewModel.browser_OpenNewTab(e);
                // アクティブになるウィンドウのUidを設定
                e.Uid = browser.Uid;
            }
            else
            {
                // 子ウィンドウからの、他拡張機能からのポップアップを同じウィンドウに表示する
                BrowserWindow win;

                // Popups from a child browser carry a browser Uid, while other requests carry a
                // window Uid, which is why there are two different lookups.
                if (e.IsCreatedByNewWindowEvent)
                {
                    win = this.FindBrowserWindowFromBrowser(e.Uid);

                }
                else
                {
                    // 要求元のウィンドウを取得して、表示を依頼する
                    win = this.FindBrowserWindow(e.Uid);
                }
                // When no window or view model matches, the request is dropped without error.
                if (win != null)
                {
                    var vm = win.DataContext as BrowserWindowViewModel;
                    if (vm != null)
                    {
                        vm.browser_OpenNewTab(e);
                    }
                }
            }
        }


        /// <summary>
        /// ドキュメントタイトル変更
        /// </summary>
        /// <param name="parameter"></param>
        private void DocumentTitleChanged(object parameter)
        {
            // Updates the tab header and, through the owning view model, the window title. Each
            // step is skipped on its own when its target is not found.
            var e = parameter as DocumentTitleChangedEventArgs;
            if (e == null)
            {
                return;
            }
            // タブタイトルを変更する
            var tab = this.FindBrowserTab(e.Uid);
            if (tab != null)
            {
                tab.Header = e.PageTitle;
            }

            // ウィンドウのタイトルを変更する
            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_DocumentTitleChanged(e);
                }
            }
        }

        /// <summary>
        /// ページ読込中
        /// </summary>
        /// <param name="parameter"></param>
        private void WebpageLoading(object parameter)
        {
            // Sets the tab's loading indicator directly, then lets the view model refresh its
            // state. Nothing in this class clears IsLoading.
            var e = parameter as WebpageLoadingEventArgs;
            if (e == null)
            {
                return;
            }
            // タブインジケータを表示する
            var tab = this.FindBrowserTab(e.Uid);
            if (tab != null)
            {
                tab.IsLoading = true;
            }

            // ウィンドウの戻る、進むの状態を更新する
            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_WebpageLoading(e.Uid);
                }
            }
        }

        /// <summary>
        /// ドキュメントロード完了
        /// </summary>
        /// <param name="parameter"></param>
        private void WebpageLoaded(object parameter)
        {
            // Only forwards the event. Unlike WebpageLoading, it does not touch the tab object
            // itself.
            var e = parameter as WebpageLoadedEventArgs;
            if (e == null)
            {
                return;
            }
            // ウィンドウの戻る、進むの状態を更新する
            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_WebpageLoaded(e);
                }
            }
        }

        /// <summary>
        /// 履歴変更
        /// </summary>
        /// <param name="parameter"></param>
        private void HistoryChanged(object parameter)
        {
            // The Uid names a browser tab, so FindBrowserWindowFromBrowser scans every tab of
            // every window under WindowListLock to find the owning window.
            var e = parameter as HistoryChangedEventArgs;
            if (e == null)
            {
                return;
            }
            // ウィンドウの戻る、進むの状態を更新する
            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_HistoryChanged(e);
                }
            }
        }

        /// <summary>
        /// ファビコンURL取得完了
        /// </summary>
        /// <param name="parameter"></param>
        private void GetFaviconCompleted(object parameter)
        {
            // The icon change is handled entirely by the owning view model. A missing window, or a
            // DataContext of another type, means the event is ignored.
            var e = parameter as GetFaviconCompletedEventArgs;
            if (e == null)
            {
                return;
            }
            // ファビコンを変更する
            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_GetFaviconCompleted(e);
                }
            }
        }

        /// <summary>
        /// タッチアイコンURL取得完了
        /// </summary>
        /// <param name="parameter"></param>
        private void GetTouchIconCompleted(object parameter)
        {

        }

        /// <summary>
        /// URL更新
        /// </summary>
        /// <param name="parameter"></param>
        private void SourceChanged(object parameter)
        {
            // Uses the same routing as the other browser events: cast, find the owning window by
            // browser Uid, then call browser_SourceChanged on its view model.
            var e = parameter as SourceChangedEventArgs;
            if (e == null)
            {
                return;
            }

            // アドレスバーを更新する
            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_SourceChanged(e);
                }
            }
        }

        /// <summary>
        /// ウェブページ閉じた
        /// </summary>
        /// <param name="parameter"></param>
        private void WebpageClosed(object parameter)
        {
            // Before closing a window's only tab, opens a replacement so the window never becomes
            // empty, unless the close came from Ctrl+W (IsShortCut). The replacement uses
            // BROWSER_INIT_URL after a failed process start and HomeWELRITRAUrl otherwise, which
            // may be empty.
            var e = parameter as WebpageClosedEventArgs;
            if (e == null)
            {
                return;
            }
            // タブを閉じる
            var tabItem = this.FindBrowserTab(e.Uid);

            if (tabItem != null)
            {
                // タブを所有するウィンドウを取得する
                var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);

                if (browserWindow != null)
                {
                    // 最後の画面を閉じる場合、初期ページをオープンする
                    var vm = browserWindow.DataContext as BrowserWindowViewModel;
                    if (vm != null)
                    {
                        // Items is counted before CloseItem runs, so a count of 1 means the tab
                        // being closed is the last one in the window.
                        if ((vm.Items.Count == 1) && (!e.IsShortCut))
                        {
                            // タブのショートカットキー Ctrl + W で閉じる場合は新規で開かない
                            // プロセス起動失敗時は初期URLを開く
                            var args = new OpenNewTabEventArgs(AppType.APP_BROWSER);
                            if (e.IsProcessFailed)
                            {
                                args.Url = BrowserControl.BROWSER_INIT_URL;
                            }
                            else
                            {
                                args.Url = HomeWELRITRAUrl;
                            }
                            vm.browser_OpenNewTab(args);
                        }
                    }

                    // タブを閉じる
                    TabablzControl.CloseItem(tabItem);
                }
            }
        }

        /// <summary>
        /// ステータス変更
        /// </summary>
        /// <param name="parameter"></param>
        private void StatusTextChanged(object parameter)
        {
            // Ignores status text from background tabs. Only the tab whose Uid equals the window's
            // ActiveApp updates the status display.
            var e = parameter as StatusTextChangedEventArgs;
            if (e == null)
            {
                return;
            }

            var browserWindow = this.FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                BrowserWindowViewModel vm = browserWindow.DataContext as BrowserWindowViewModel;

                if ((vm!=null) && (vm.ActiveApp.Uid == e.Uid))
                {
                    browserWindow.BrowserStatusTextChanged(e.StatusText, e.Url);
                }

            }
        }

        /// <summary>
        /// キー入力
        /// </summary>
        /// <param name="parameter"></param>
        private void BrowserKeyDown(object parameter)
        {
            // Shortcuts apply only when the owning window is active and the key came from its
            // active tab. Checks run top to bottom and the first match returns, so their order
            // settles overlaps. For example, Ctrl+Shift+PageDown hits the forward branch because
            // its PageDown test ignores Shift. Handled tells the raiser whether the key was
            // consumed.
            var e = parameter as BrowserKeyDownEventArgs;
            if (e == null)
            {
                return;
            }

            // アクティブウィンドウを取得
            BrowserWindow win = FindBrowserWindowFromBrowser(e.Uid);
            if ((win != null) && (win.IsActiveWindow()))
            {
                // アクティブならばViewModelにコマンド実行依頼
                var vm = win.DataContext as BrowserWindowViewModel;
                if ((vm != null) && (vm.ActiveApp.Uid == e.Uid))
                {
                    // Ctrl + Tab / Ctrl + PageDown　タブ移動
                    if (((e.IsCtrlDown && !e.IsShiftDown && e.DownKey == Key.Tab) || (e.IsCtrlDown && e.DownKey == Key.PageDown)))
                    {
                        vm.MoveCurrentTab(true);
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + Shift + Tab / Ctrl + PageUp　タブ移動（逆方向）
                    if ((((e.IsCtrlDown && e.IsShiftDown) && e.DownKey == Key.Tab) || (e.IsCtrlDown && e.DownKey == Key.PageUp)))
                    {
                        vm.MoveCurrentTab(false);
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + L　アドレスバーにフォーカス
                    if (((e.IsCtrlDown) && (e.DownKey == Key.L)))
                    {
                        // アドレスバーにフォーカスする
                        win.FocusAddressBar();
                        // Returns without setting Handled, so the raiser sees the key as
                        // unconsumed even though focus has moved.
                        return;
                    }

                    // Ctrl + P　印刷
                    if (((e.IsCtrlDown) && (e.DownKey == Key.P)))
                    {
                        // 印刷権限チェックを行う
                        if ((e.FromOther) && (GrobalSettingInfo.GetInstance().AllowPrint))
                        {
                            //印刷コマンド実行
                            vm.ExecutePrintPage();
                        }
                        // Printing runs only when FromOther is set and printing is allowed.
                        // Handled is true exactly when printing is not allowed, so a disallowed
                        // Ctrl+P is always consumed and an allowed one is reported as unhandled.
                        e.Handled = !GrobalSettingInfo.GetInstance().AllowPrint;
                        return;
                    }

                    // Ctrl + F　ページ内検索（何もしない）
                    if (((e.IsCtrlDown) && (e.DownKey == Key.F)))
                    {
                        // Returns before the later checks and leaves Handled unchanged.
                        return;
                    }

                    // Ctrl + H　履歴
                    if (((e.IsCtrlDown) && (e.DownKey == Key.H)))
                    {
                        // 履歴
                        vm.ExecuteHistory();
                        // Each action branch below sets Handled after calling the view model, so
                        // the key is reported as consumed once the command has been issued.
                        e.Handled = true;
                        return;
                    }
                    // Ctrl + J ダウンロードファイルリスト
                    if (((e.IsCtrlDown) && (e.DownKey == Key.J)))
                    {
                        // ダウンロード
                        vm.ExecuteOpenDownloadFileList();
                        e.Handled = true;
                        return;
                    }
                    // Ctrl + R リロード
                    if (((e.IsCtrlDown) && (e.DownKey == Key.R)))
                    {
                        // 再読込
                        vm.ExcecuteReload();
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + U　何もせず処理済みにする
                    if (((e.IsCtrlDown) && (e.DownKey == Key.U)))
                    {

                        // Marked consumed without any action, so Ctrl+U has no effect.
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + Q ブラウザを閉じる
                    if (((e.IsCtrlDown) && (e.DownKey == Key.Q)))
                    {
                        // QuitApplication may show a modal confirmation first, so Handled is set
                        // only after it returns, whether or not the user cancelled.
                        this.QuitApplication(BrowserProcessExitCode.Quit);
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + T　新しいタブ
                    if (((e.IsCtrlDown) && (e.DownKey == Key.T)))
                    {
                        Logger.WriteInfoLog("Add tab.[Ctrl + T:from browser]");

                        // 新しいタブコマンド実行
                        vm.ExecuteAddNewTab();
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + N　新しいウィンドウ
                    if (((e.IsCtrlDown) && (e.DownKey == Key.N)))
                    {
                        // Opens a new window through the view model. The log text is the same as
                        // in the Ctrl+T branch.
                        Logger.WriteInfoLog("Add tab.[Ctrl + T:from browser]");

                        // 新しいウィンドウコマンド実行
                        vm.ExecuteOpenNewWindow();
                        e.Handled = true;
                        return;
                    }

                    // Ctrl + W　現在のタブを閉じる
                    if (((e.IsCtrlDown) && (e.DownKey == Key.W)))
                    {
                        Logger.WriteInfoLog("Close tab.[Ctrl + W:from browser]");

                        // タブ閉じるコマンド実行
                        var ev = new WebpageClosedEventArgs();
                        // IsShortCut stops WebpageClosed from opening a replacement when this is
                        // the window's last tab. The handler is called directly here rather than
                        // published.
                        ev.Uid = e.Uid;
                        ev.IsShortCut = true;
                        this.WebpageClosed(ev);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// タブ閉じる
        /// </summary>
        /// <param name="parameter"></param>
        private void TabClosed(object parameter)
        {
            // Closes the tab's browser at once when it has no running download. Otherwise the
            // browser is stored in DelayCloseBrowserList under its Uid and closed with
            // CloseApp(false). DownloadCompleted or DownloadCanceled disposes its InnerBrowser
            // once the last download for that Uid ends.
            var e = parameter as TabClosedEventArgs;
            if (e == null)
            {
                return;
            }
            // アクティブウィンドウを取得
            BrowserWindow browserWindow = FindBrowserWindowFromBrowser(e.Uid);
            if (browserWindow != null)
            {
                var vm = browserWindow.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    var selectedTab = this.FindBrowserTab(browserWindow, e.Uid);
                    if (selectedTab != null)
                    {
                        var app = selectedTab.Content as AppContainerBase;
                        if (app is BrowserControl)
                        {
                            var browser = app as BrowserControl;

                            bool IsDelayClose = false;

                            // The query is lazy and runs when Count() is evaluated. It counts
                            // entries whose BrowserUid is this browser and that are still
                            // downloading.
                            var downloadlist = DownloadItemList.Where(p => p.BrowserUid == app.Uid && p.IsDownloading);
                            if ((downloadlist != null) && (downloadlist.Count() > 0))
                            {
                                lock (DelayCloseWindowLock)
                                {
                                    // ダウンロードが進行中の場合、ダウンロードリストに登録、遅延終了する
                                    Logger.WriteInfoLog("DelayCloseWindow add:" + "{0}", app.Uid);
                                    // Dictionary.Add throws ArgumentException if the Uid is
                                    // already present, so one browser cannot be deferred twice
                                    // before its downloads end.
                                    DelayCloseBrowserList.Add(app.Uid, app as BrowserControl);
                                    IsDelayClose = true;
                                }
                            }

                            browser.CloseApp(!IsDelayClose);

                        }
                    }

                }
            }




        }

        /// <summary>
        /// ダウンロード開始
        /// </summary>
        /// <param name="parameter"></param>
        private void DownloadStarted(object parameter)
        {
            // Builds the list entry before the limit check, so an over-limit download can be
            // cancelled through it. When five or more downloads are already running, the new one
            // is cancelled and never listed. Example: with four running, a fifth is accepted; a
            // sixth is cancelled.
            var e = parameter as DownloadStartedEventArgs;
            if (e == null)
            {
                return;
            }

            this.Logger.WriteInfoLog(e.FileName);

            DownloadItemViewModel item = new DownloadItemViewModel(e.DownloadOperation);
            item.BrowserUid = e.Uid;
            item.Status = Win32.BINDSTATUS.BINDSTATUS_BEGINDOWNLOADDATA;
            // A null total (unknown size) becomes 0, so such a download adds nothing to the
            // maximum the timer sums.
            item.MaxProgress = e.DownloadOperation.TotalBytesToReceive ?? 0;
            item.FileName = Path.GetFileName(e.FileName);
            item.FilePath = e.FilePath;
            item.UpdateDate = DateTime.Now;

            // ダウンロードファイル種別のアイコンを取得
            item.SetIcon();

            lock (DownloadListLock)
            {
                // ダウンロード中が5個以上ある場合ダウンロードを停止する
                var downloads = DownloadItemList.Where(p => p.IsDownloading);
                if ((downloads != null) && (downloads.Count() >= 5))
                {
                    Logger.WriteInfoLog("Download count limit.");
                    item.CancelDownload();

                    return;
                }
            }

            // Set before the e.IsCanceled test, so the status becomes PROGRESS even for a start
            // already marked cancelled. UpdateProgress below also runs in both cases.
            this.DownloadStatus = DL_STATE_PROGRESS;



            // キャンセルでない場合はダウンロードリストに登録する
            if (!e.IsCanceled)
            {
                lock (DownloadListLock)
                {
                    // ダウンロードリストに追加する
                    this.DownloadItemList.Insert(0, item);
                    // A 0 % update is published right after insertion, so tabs switch to the
                    // downloading icon before the first timer tick.
                    DownloadProgressCangedEventArgs ev = new DownloadProgressCangedEventArgs();
                    ev.CurrentRatio = 0;
                    ev.DownloadStatus = DownloadStatus;
                    // タブのダウンロードアイコンを更新する
                    Messaging.DownloadProgressCanged.Publish(ev);

                    // 進捗率バーを表示開始する
                    if (!this.DownloadProgressTimer!.Enabled)
                    {
                        // Started only if idle, so concurrent downloads share one timer.
                        // DownloadCompleted and DownloadCanceled stop it once no item is
                        // downloading.
                        this.DownloadProgressTimer.Enabled = true;
                        this.DownloadProgressTimer.Start();
                    }
                }
            }

            // 進捗状況確認開始
            item.UpdateProgress();


        }

        /// <summary>
        /// ダウンロード完了
        /// </summary>
        /// <param name="parameter"></param>
        private void DownloadCompleted(object parameter)
        {

            // Recomputes the overall status from the whole list rather than from the finished
            // item. If any item is still downloading, the status stays PROGRESS and nothing is
            // published. Only when none remain is a 100 % COMPLETE update sent and the timer
            // stopped.
            var e = parameter as DownloadCompletedEventArgs;
            if (e == null)
            {
                return;
            }

            this.Logger.WriteInfoLog(e.FileName);

            // ダウンロード中ファイルがなくなった場合、処理を終了する
            this.DownloadStatus = DL_STATE_NORMAL;
            lock (DownloadListLock)
            {
                var item = this.DownloadItemList.FirstOrDefault(p => p.IsDownloading);
                if (item != null)
                {
                    this.DownloadStatus = DL_STATE_PROGRESS;
                }
                else
                {
                    this.DownloadStatus = DL_STATE_COMPLETE;
                    // タブのダウンロードアイコンを更新する
                    DownloadProgressCangedEventArgs ev = new DownloadProgressCangedEventArgs();
                    ev.CurrentRatio = 100;
                    ev.DownloadStatus = DownloadStatus;

                    this.Messaging.DownloadProgressCanged.Publish(ev);

                    // 進捗バー停止
                    this.DownloadProgressTimer.Enabled = false;
                    this.DownloadProgressTimer.Stop();
                }
            }

            lock (DelayCloseWindowLock)
            {
                // Disposes the deferred browser only when no download with its Uid is still
                // running. With two downloads from one tab, the first completion keeps it deferred
                // and the second disposes it. Errors are logged and not rethrown.
                if ((this.DownloadItemList.FirstOrDefault(p => p.IsDownloading && p.BrowserUid == e.Uid) == null) &&
                    DelayCloseBrowserList.ContainsKey(e.Uid) && DelayCloseBrowserList[e.Uid] != null)
                {
                    try
                    {
                        var selectedTab = DelayCloseBrowserList[e.Uid];
                        Logger.WriteInfoLog("DelayCloseWindow remove:" + "{0}", selectedTab.Uid);
                        if (selectedTab.InnerBrowser != null)
                        {
                            selectedTab.InnerBrowser.Dispose();
                        }
                        DelayCloseBrowserList.Remove(selectedTab.Uid);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteErrorLog(ex.Message);
                        Logger.WriteErrorLog(ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// ダウンロードキャンセル完了
        /// </summary>
        /// <param name="parameter"></param>
        private void DownloadCanceled(object parameter)
        {

            // Cancelled entries are dropped from the list, unlike completed ones. When no download
            // is left, a COMPLETE update with IsCanceled set is published and the timer stops.
            var e = parameter as DownloadCanceledEventArgs;
            if (e == null)
            {
                return;
            }

            this.Logger.WriteInfoLog(e.FileName);

            // ダウンロード中ファイルがなくなった場合、処理を終了する
            this.DownloadStatus = DL_STATE_NORMAL;
            lock (DownloadListLock)
            {
                // Matches on FilePath ignoring case and removes only the first match.
                var item = this.DownloadItemList.FirstOrDefault(p => string.Compare(p.FilePath, e.FilePath, true) == 0);
                if (item != null)
                {
                    this.DownloadItemList.Remove(item);
                }


                item = this.DownloadItemList.FirstOrDefault(p => p.IsDownloading);
                if (item != null)
                {
                    this.DownloadStatus = DL_STATE_PROGRESS;
                }
                else
                {
                    this.DownloadStatus = DL_STATE_COMPLETE;
                    // タブのダウンロードアイコンを更新する
                    DownloadProgressCangedEventArgs ev = new DownloadProgressCangedEventArgs();
                    ev.CurrentRatio = 100;
                    ev.DownloadStatus = DL_STATE_COMPLETE;
                    ev.IsCanceled = true;
                    // 進捗状況を更新
                    this.Messaging.DownloadProgressCanged.Publish(ev);

                    // 進捗バー停止
                    this.DownloadProgressTimer.Enabled = false;
                    this.DownloadProgressTimer.Stop();

                }
            }

            lock (DelayCloseWindowLock)
            {
                // Applies the same deferred-close release as DownloadCompleted, checked after the
                // cancelled entry has been removed.
                if ((this.DownloadItemList.FirstOrDefault(p => p.IsDownloading && p.BrowserUid == e.Uid) == null) &&
                                DelayCloseBrowserList.ContainsKey(e.Uid) && DelayCloseBrowserList[e.Uid] != null)
                {
                    try
                    {
                        var selectedTab = DelayCloseBrowserList[e.Uid];
                        Logger.WriteInfoLog("DelayCloseWindow remove:" + "{0}", selectedTab.Uid);
                        if (selectedTab.InnerBrowser != null)
                        {
                            selectedTab.InnerBrowser.Dispose();
                        }
                        DelayCloseBrowserList.Remove(selectedTab.Uid);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteErrorLog(ex.Message);
                        Logger.WriteErrorLog(ex.StackTrace);
                    }
                }
            }


        }


        /// <summary>
        /// Runs every 500 ms on a timer thread. Progress is the truncated ratio of summed received
        /// bytes to summed totals over all in-progress items. Example: 500/1000 and 1500/3000 give
        /// 2000/4000, so 50. A ratio of 1/3 gives 33. With no item in progress, nothing is
        /// published.
        /// </summary>
        private void DownloadProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The list changes on the UI thread, so it is read there.
            IEnumerable<DownloadItemViewModel> downloadItems = Application.Current.Dispatcher.Invoke(() => DownloadItemList.Where(p => p.IsDownloading == true).ToList());
            if (downloadItems != null && downloadItems.ToList().Count > 0)
            {
                // The sums are converted to decimal so the division is not integer division and
                // the percentage is formed before truncation.
                var maxProgress = downloadItems.Sum(p => Convert.ToDecimal(p.MaxProgress));
                var currentProgress = downloadItems.Sum(p => Convert.ToDecimal(p.CurrentProgress));
                this.DownloadStatus = DL_STATE_PROGRESS;

                VALDADEX.Event.DownloadProgressCangedEventArgs ev = new DownloadProgressCangedEventArgs();
                // A zero summed maximum (for example, every size unknown) publishes 0 instead of
                // dividing by zero.
                ev.CurrentRatio = maxProgress == 0 ? 0 : (int)Math.Truncate((currentProgress / maxProgress) * 100);
                ev.DownloadStatus = DownloadStatus;
                // 進捗状況を更新
                this.Messaging.DownloadProgressCanged.Publish(ev);
            }
        }

        /// <summary>
        /// ダウンロードボタンの状態を完了表示からリセットに変更する
        /// </summary>
        /// <param name="parameter"></param>
        private void ResetDownloadIcon(object parameter)
        {
            // ダウンロード完了表示をリセット
            this.DownloadStatus = DL_STATE_NORMAL;

            // タブのダウンロードアイコンを更新する
            DownloadProgressCangedEventArgs e = new DownloadProgressCangedEventArgs();
            // The field becomes NORMAL while the published event carries RESET. Subscribers
            // therefore receive a distinct reset signal that DownloadStatus itself never holds.
            e.CurrentRatio = 100;
            e.DownloadStatus = DL_STATE_RESET;
            this.Messaging.DownloadProgressCanged.Publish(e);
        }

        /// <summary>
        /// Keeps at most one file browser window. A null or wrongly typed parameter is still
        /// accepted, with an empty Uid and path. The first request creates the window, owned by and
        /// centred on the requesting window when its Uid is found. Later requests activate the
        /// existing window and, when a path is given, navigate it there.
        /// </summary>
        private void OpenFileBrowseList(object parameter)
        {
            string uid = "";
            string InitFilePath = "";

            var e = parameter as OpenFileBrowseListEventArgs;
            if (e != null)
            {
                uid = e.Uid;
                InitFilePath = e.InitFilePath;
            }

            this.Logger.WriteInfoLog("SourceWindow Uid:{0}", uid);

            if (this.FileBrowseWindow == null)
            {
                this.Logger.WriteInfoLog("Create window.");
                BrowserWindow? win = FindBrowserWindow(uid);

                this.FileBrowseWindow = new FileBrowseWindow(false, InitFilePath);
                if (win != null)
                {
                    this.FileBrowseWindow.Owner = win;
                    this.FileBrowseWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                // Closed is hooked so that FileBrowseWindow_Closed clears the field, and the next
                // request creates a new window.
                this.FileBrowseWindow.Closed += this.FileBrowseWindow_Closed;
                this.FileBrowseWindow.Show();
            }
            else
            {
                this.Logger.WriteInfoLog("Activate window.");
                this.FileBrowseWindow.Activate();
                // ファイルパスが指定されていれば、フォルダを指定された場所まで表示する
                if (!String.IsNullOrEmpty(InitFilePath))
                {
                    FileBrowseWindowViewModel vm = this.FileBrowseWindow.DataContext as FileBrowseWindowViewModel;

                    if (vm != null)
                    {
                        vm.Navigate(false, InitFilePath);
                    }

                }
            }

        }

        /// <summary>
        /// 引数で渡されたパスがダウンロード中であるかどうか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CheckFileIsDownloading(string path)
        {
            // Compares paths ignoring case and ignores finished entries with the same path. A path
            // not in the list gives false.
            lock (DownloadListLock)
            {
                var item = this.DownloadItemList.FirstOrDefault(p => string.Compare(p.FilePath, path, true) == 0 && p.IsDownloading == true);
                if (item != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 削除済みのファイルをリストから除去する
        /// </summary>
        public void RemoveDeletedFile()
        {
            // Walks backwards so RemoveAt never shifts an index still to be visited. With three
            // items where the last two files are gone, index 2 and then index 1 are removed
            // without skipping either.
            lock (DownloadItemLock)
            {
                for (int i = this.DownloadItemList.Count - 1; i >= 0; i--)
                {
                    DownloadItemViewModel item = this.DownloadItemList[i];
                    if (!File.Exists(item.FilePath))
                    {
                        this.DownloadItemList.RemoveAt(i);
                    }
                }
            }

        }

        /// <summary>
        /// Opens a local file as a browser tab in the window named by the event's Uid, or in the
        /// first registered window when that Uid matches none. Only existing files whose lowercase
        /// extension passes the two extension tests below qualify; anything else is ignored. A zip
        /// goes to the file browser, and a csv is shown through a .txt copy.
        /// </summary>
        private void OpenLocalFile(object parameter)
        {

            string uid = "";

            var e = parameter as OpenLocalFileEventArgs;
            if (e == null)
            {
                return;
            }

            uid = e.Uid;
            string path = e.Path;

            // アクティブウィンドウを取得
            BrowserWindow? win = FindBrowserWindow(uid);

            if (win == null)
            {
                // 取得したウィンドウがみつからなかった場合最初のウィンドウを取得する
                win = WindowList[0];
                // The fallback window's Uid replaces the original, so the tab request names the
                // window actually used.
                uid = win.Uid;
            }

            var ext = Path.GetExtension(path);
            // Together the tests allow pdf, png, gif, jpeg, jpg, jpe, jps, bmp, html, htm, shtml,
            // phtml, xml, zip, txt, csv and log. The exclusions remove the rest of
            // ViewerAllowExtList.
            if ((!String.IsNullOrEmpty(ext)) &&
                (ViewerAllowExtList.Contains(ext.ToLower())) &&
                (File.Exists(e.Path)) &&
                (((ext.ToLower() != ".doc") &&
                (ext.ToLower() != ".docx") &&
                (ext.ToLower() != ".xls") &&
                (ext.ToLower() != ".xlsx") &&
                (ext.ToLower() != ".ppt") &&
                (ext.ToLower() != ".pptx") &&
                (ext.ToLower() != ".xdw") &&
                (ext.ToLower() != ".xct") &&
                (ext.ToLower() != ".xbd") &&
                (ext.ToLower() != ".tiff") &&
                (ext.ToLower() != ".tif"))))
            {
                // 開く
                if (ext.ToLower() == ".zip")
                {
                    // Zipファイルはファイルブラウザで表示する
                    OpenFileBrowseListEventArgs args = new OpenFileBrowseListEventArgs();
                    // Passes the event's original Uid, so the file browser's owner is looked up
                    // from the request. A Uid that matched no window leaves the file browser
                    // without an owner.
                    args.Uid = e.Uid;
                    args.InitFilePath = e.Path;
                    this.OpenFileBrowseList(args);
                    return;
                }
                else if (ext.ToLower() == ".csv")
                {
                    try
                    {
                        // Places the copy under TmpDirPath at the same relative location with .txt
                        // appended. Example: <DownloadDir>\sub\data.csv becomes
                        // <TmpDirPath>\sub\data.csv.txt. Replace is case-sensitive and replaces
                        // every occurrence. A path that does not contain DownloadDir keeps its
                        // folder and only gains .txt.
                        var newPath = e.Path.Replace(GrobalSettingInfo.GetInstance().DownloadDir, GrobalSettingInfo.GetInstance().TmpDirPath) + ".txt";
                        if (!File.Exists(newPath))
                        {
                            var di = new DirectoryInfo(Path.GetDirectoryName(newPath));
                            if (!di.Exists)
                            {
                                di.Create();
                            }
                            File.Copy(e.Path, newPath);
                        }
                        else
                        {
                            Logger.WriteInfoLog("alreadey exists.{0}", newPath);
                            // Overwrites an existing copy only when its hash differs from the
                            // source, so an unchanged csv is not copied again on every open.
                            var htmlHash = SysUtil.ComputeFileHash(newPath);
                            var fileHash = SysUtil.ComputeFileHash(e.Path);
                            if (string.Compare(htmlHash, fileHash) != 0)
                            {
                                File.Copy(e.Path, newPath, true);
                            }
                        }
                        // Reached only after the copy step succeeds. On any exception, the
                        // original csv path is opened instead.
                        path = newPath;

                    }
                    catch (Exception ex)
                    {
                        Logger.WriteErrorLog(ex.Message);
                        Logger.WriteErrorLog(ex.StackTrace);
                    }

                }
                var openArgs = new OpenNewTabEventArgs(AppType.APP_BROWSER, path);
                openArgs.IsActive = true;
                openArgs.IsCreatedByNewWindowEvent = false;
                openArgs.IsOpenNewWindow = false;
                openArgs.Uid = uid;
                // 指定されたウィンドウを画面の先頭に表示し、新しいタブにブラウザを起動する
                // 取得したウィンドウがみつかった場合は、そのウィンドウにブラウザを起動する

                var vm = win.DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    vm.browser_OpenNewTab(openArgs);

                    // Closing the file browser fires FileBrowseWindow_Closed, which disposes its
                    // view model and clears the field.
                    if (FileBrowseWindow != null)
                    {
                        FileBrowseWindow.Close();
                    }
                }

            }

        }

        /// <summary>
        /// ファイルブラウザウィンドウ終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileBrowseWindow_Closed(object? sender, EventArgs e)
        {
            // Unsubscribes, disposes the view model and clears the field, so OpenFileBrowseList
            // builds a fresh window on its next call.
            this.FileBrowseWindow.Closed -= this.FileBrowseWindow_Closed;
            var vm = this.FileBrowseWindow.DataContext as FileBrowseWindowViewModel;

            if (vm != null)
            {
                vm.Dispose();
            }
            this.FileBrowseWindow = null;
        }

        /// <summary>
        /// ファイル選択完了
        /// </summary>
        /// <param name="parameter"></param>
        private void FileSelected(object parameter)
        {
            // The selection window is always closed and its view model disposed once an event
            // arrives. The selected files are kept only on a positive result.
            var e = parameter as FileSelectEventArgs;
            if (e == null)
            {
                return;
            }
            if (this.FileSelectWindow != null)
            {
                if (e.WindowResult)
                {
                    SelectedFileList = e.FileList;
                }
                var vm = this.FileSelectWindow.DataContext as FileBrowseWindowViewModel;

                if (vm != null)
                {
                    vm.Dispose();
                }
                this.FileSelectWindow.Close();
                this.FileSelectWindow = null;
            }
        }


        /// <summary>
        /// 指定されたIdのWindowの参照を返す
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        BrowserWindow FindBrowserWindow(string uid)
        {
            // Matches the window's own Uid with an ordinal, case-sensitive comparison. Windows
            // whose tab control has null Items are skipped. Returns null when nothing matches.
            lock (WindowListLock)
            {
                foreach (var win in this.WindowList)
                {
                    if ((win.InitialTabablzControl.Items != null) && (string.Compare(win.Uid, uid, StringComparison.Ordinal) == 0))
                    {
                        return win;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// 指定されたIdのブラウザを所有するWindowの参照を返す
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        BrowserWindow FindBrowserWindowFromBrowser(string uid)
        {
            // Browser Uids are separate from window Uids. This scans tab contents across all
            // windows and returns the first window holding an AppContainerBase with that Uid.
            // WindowListLock is held for the whole scan, whose cost grows with the total number of
            // tabs.
            lock (WindowListLock)
            {
                foreach (var win in this.WindowList)
                {
                    if (win.InitialTabablzControl.Items != null)
                    {
                        foreach (var item in win.InitialTabablzControl.Items)
                        {
                            var tab = item as DragTabHeaderedItemViewModel;
                            if (tab != null)
                            {
                                var app = tab.Content as AppContainerBase;
                                if (app != null)
                                {
                                    if (string.Compare(app.Uid, uid, StringComparison.Ordinal) == 0)
                                    {
                                        return win;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            return null;

        }


        /// <summary>
        /// 指定されたIdのブラウザを所有するTabを返す
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        DragTabHeaderedItemViewModel FindBrowserTab(string uid)
        {
            // Performs the same scan as FindBrowserWindowFromBrowser but returns the matching tab
            // view model instead of its window.
            lock (WindowListLock)
            {
                foreach (var win in this.WindowList)
                {
                    if (win.InitialTabablzControl.Items != null)
                    {
                        foreach (var item in win.InitialTabablzControl.Items)
                        {
                            var tab = item as DragTabHeaderedItemViewModel;
                            if (tab != null)
                            {
                                var app = tab.Content as AppContainerBase;
                                if (app != null)
                                {
                                    if (string.Compare(app.Uid, uid, StringComparison.Ordinal) == 0)
                                    {
                                        return tab;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 指定されたWindow内のBrowserのDataContextであるTabを返す
        /// </summary>
        /// <param name="win"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        DragTabHeaderedItemViewModel FindBrowserTab(BrowserWindow win, string uid)
        {
            // Searches a single window and takes no lock. A null window gives null.
            if (win != null)
            {
                foreach (var item in win.InitialTabablzControl.Items)
                {
                    var tab = item as DragTabHeaderedItemViewModel;
                    if (tab != null)
                    {
                        var app = tab.Content as AppContainerBase;
                        if (app != null)
                        {
                            if (string.Compare(app.Uid, uid, StringComparison.Ordinal) == 0)
                            {
                                return tab;
                            }
                        }
                    }
                }
            }

            return null;

        }

        /// <summary>
        /// 引数で指定されたWindow内のTabablzControlを返す
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public TabablzControl GetTabablzControl(string uid)
        {
            // The uid here is a window Uid. An unknown one gives null.
            BrowserWindow? win = FindBrowserWindow(uid);

            if (win != null)
            {
                return win.InitialTabablzControl;
            }

            return null;

        }

        /// <summary>
        /// アプリケーション起動時にウィンドウを起動した時に呼び出される
        /// </summary>
        /// <param name="win"></param>
        public void AddWindow(BrowserWindow win)
        {
            // Rejects a duplicate Uid with a warning, so each window appears at most once in
            // WindowList.
            lock (WindowListLock)
            {
                if (WindowList.FirstOrDefault(p => p.Uid == win.Uid) == null)
                {
                    Logger.WriteInfoLog("Add window.[{0}]", win.Uid);
                    this.WindowList.Add(win);
                }
                else
                {
                    Logger.WriteWarnLog("Add window failed. Window already exists.[{0}]", win.Uid);

                }
            }
        }

        /// <summary>
        /// ウィンドウ終了時に呼び出される
        /// </summary>
        /// <param name="win"></param>
        public void RemoveWindow(BrowserWindow win)
        {
            // Closes each BrowserControl tab of the removed window under the same deferred-close
            // rule as TabClosed. The shutdown check runs whether or not the window was found.
            lock (WindowListLock)
            {
                if (WindowList.FirstOrDefault(p => p.Uid == win.Uid) != null)
                {
                    Logger.WriteInfoLog("Remove window.[{0}]", win.Uid);
                    this.WindowList.Remove(win);

                    var vm = win.DataContext as BrowserWindowViewModel;
                    if (vm != null)
                    {
                        // アプリが終了し始めたときの処理を実行
                        foreach (var item in vm.Items)
                        {
                            if (item != null)
                            {
                                var app = item.Content as AppContainerBase;
                                if (app is BrowserControl)
                                {
                                    var browser = app as BrowserControl;

                                    bool IsDelayClose = false;

                                    var downloadlist = DownloadItemList.Where(p => p.BrowserUid == app.Uid && p.IsDownloading);
                                    if ((downloadlist != null) && (downloadlist.Count() > 0))
                                    {
                                        lock (DelayCloseWindowLock)
                                        {
                                            // ダウンロードが進行中の場合、ダウンロードリストに登録、遅延終了する
                                            Logger.WriteInfoLog("DelayCloseWindow add:" + "{0}", app.Uid);
                                            DelayCloseBrowserList.Add(app.Uid, app as BrowserControl);
                                            IsDelayClose = true;
                                        }
                                    }

                                    browser.CloseApp(!IsDelayClose);

                                }
                            }
                        }

                    }
                }
                else
                {
                    Logger.WriteWarnLog("Remove window failed. Window not found.[{0}]", win.Uid);
                }

                // Example: with two windows, removing one leaves a count of 1 and nothing more
                // happens. Removing the other leaves 0, and the application shuts down while
                // WindowListLock is held.
                if (WindowList.Count == 0)
                {
                    Application.Current.Shutdown();
                }
            }
        }

        public void ActivateWindow(string uid)
        {
            // PresentationSource.FromVisual gives null for a window without a native handle, in
            // which case nothing happens. Otherwise the handle is passed to SysUtil.ActiveWindow.
            BrowserWindow win = this.FindBrowserWindow(uid);
            if (win != null)
            {
                // ウィンドウをactiveにする
                HwndSource source = (HwndSource)PresentationSource.FromVisual(win);
                if (source != null)
                {
                    SysUtil.ActiveWindow(source.Handle);
                }
            }

        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        /// <param name="uid"></param>
        public void CloseBrowserWindow(string uid)
        {
            // 指定されたIdのウィンドウを検索
            BrowserWindow win = FindBrowserWindow(uid);

            if (win != null)
            {
                // IsFinal is set before Close, so the window already carries the flag while it
                // closes.
                win.IsFinal = true;
                win.Close();
            }
        }

        /// <summary>
        /// アクティブウィンドウを返す
        /// </summary>
        /// <returns></returns>
        public Window GetActiveWindow()
        {
            // Falls back to the first registered window when none is active, for example while
            // another application has focus.
            lock (WindowListLock)
            {
                Window win = WindowList.FirstOrDefault(P => P.IsActive);
                if (win == null)
                {
                    win = WindowList[0];
                }

                return win;
            }

        }

        /// <summary>
        /// Looks up by window Uid with ==. Unlike FindBrowserWindow, it does not require tab items,
        /// and it returns null when the Uid is absent.
        /// </summary>
        public Window GetBrowserWindow(string uid)
        {
            lock (WindowListLock)
            {
                var win = WindowList.FirstOrDefault(p => p.Uid == uid);

                return win;
            }
        }

        /// <summary>
        /// Returns the open file browser when there is one, and otherwise the first registered
        /// browser window.
        /// </summary>
        public Window GetFileBrowseWindow()
        {
            if (FileBrowseWindow != null)
            {
                return FileBrowseWindow;
            }
            else
            {
                lock (WindowListLock)
                {
                    return WindowList[0];
                }
            }
        }

        /// <summary>
        /// 関連付けされているアプリケーションで開く
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public void RunAssociateApp(string path)
        {
            // UseShellExecute true makes the shell open the path with the application registered
            // for its type instead of running it as a program. Failures are logged and not thrown.
            try
            {
                var procStartInfo = new ProcessStartInfo();
                procStartInfo.UseShellExecute = true;
                procStartInfo.FileName = path;

                Process.Start(procStartInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog(ex.Message);
                Logger.WriteErrorLog(ex.StackTrace);
            }
        }

        /// <summary>
        /// アプリケーション終了処理
        /// </summary>
        /// <param name="exitCode">終了コード</param>
        public void QuitApplication(int exitCode)
        {

            // Works in two passes. First pass (IsAppClosing false): confirm, remember the code,
            // queue every window and start preparing the first. The QuitPrepared handler walks the
            // queue and, after the last window, sets IsAppClosing and calls back here. Second
            // pass: save the placement of the window that was active at confirmation, then
            // Shutdown with the code. A forced-logout code goes straight to the second pass.
            Window win = GetActiveWindow();

            if (win == null)
            {
                lock (WindowListLock)
                {
                    win = WindowList[0];
                }
            }

            if (CsCore.BrowserProcessExitCode.IsForcedLogout(exitCode))
            {
                IsAppClosing = true;
            }

            if (!IsAppClosing)
            {
                ExitCode = exitCode;

                // Logout gets its own confirmation text; every other code uses the general close
                // text. Cancelling returns after ExitCode is stored but before any window is
                // queued.
                string msg = MessageResource.msgCloseComfirm;
                // ログアウト
                if (exitCode == BrowserProcessExitCode.Logout)
                {
                    msg = MessageResource.dlgLogoutComfirm;
                }
                if (MessageBoxResult.OK != MessageBox.Show(win, msg, Properties.Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Information))
                {
                    // キャンセル
                    return;
                }

            }

            if (IsAppClosing)
            {
                // QuitPreparedWindow is null when the second pass is entered directly, as after a
                // forced logout or the service-restart message. The first window then supplies the
                // saved placement.
                if (QuitPreparedWindow == null)
                {
                    QuitPreparedWindow = WindowList[0];
                }

                // ウィンドウ位置を設定に保持
                Properties.Settings.Default.WindowPlace = WindowPlacement.GetWindowPosition(QuitPreparedWindow);

                // アプリケーション終了
                Application.Current.Shutdown(exitCode);

            }
            else
            {
                // 処理中に他に終了した場合のために保持
                QuitPreparedWindow = win;

                // 全ウィンドウをキューイング
                foreach (var item in WindowList)
                {
                    // Takes a snapshot of the windows at confirmation time. A window opened later
                    // is not queued.
                    QuitPreparedWindowListQueue.Enqueue(item);
                }

                // 先頭からアプリ終了準備させる
                var vm = QuitPreparedWindowListQueue.Dequeue().DataContext as BrowserWindowViewModel;
                if (vm != null)
                {
                    // Only the first window is started here. Each later one is started from
                    // QuitPrepared once the previous one reports ready.
                    vm.SetClosingWindowQueue();
                    vm.QuitPrepared();
                }

            }

        }

        /// <summary>
        /// ウィンドウ終了準備
        /// </summary>
        /// <param name="parameter"></param>
        private void ClosingPrepared(object parameter)
        {
            // Routes a tab's closing-ready notice to the view model of its owning window.
            var e = parameter as ClosingPreparedEventArgs;
            if (e == null)
            {
                return;
            }

            var win = this.FindBrowserWindowFromBrowser(e.Uid);
            if (win != null)
            {
                var vm = win.DataContext as BrowserWindowViewModel;

                if (vm != null)
                {
                    vm.ClosingPrepared();
                }
            }
        }

        /// <summary>
        /// 終了準備に関わる処理
        /// </summary>
        /// <param name="parameter"></param>
        private void QuitPrepared(object parameter)
        {
            // Handles each quit-readiness report from a tab. The chain advances only when
            // vm.QuitPrepared() returns true; false waits for a later event. Example with three
            // windows: QuitApplication starts the first and two remain queued, each ready window
            // dequeues the next, and after the third the empty queue triggers the shutdown pass.
            var e = parameter as QuitPreparedEventArgs;
            if (e == null)
            {
                return;
            }

            var win = this.FindBrowserWindowFromBrowser(e.Uid);
            if (win != null)
            {
                var vm = win.DataContext as BrowserWindowViewModel;

                // 終了準備完了しているかどうか取得
                if (vm != null)
                {
                    if (vm.QuitPrepared())
                    {
                        // 次のウィンドウの終了準備を開始する
                        if (QuitPreparedWindowListQueue.Count == 0)
                        {
                            // 全ウィンドウの終了準備完了
                            IsAppClosing = true;
                            QuitApplication(ExitCode);
                        }
                        else
                        {
                            // 次のウィンドウ終了準備開始
                            lock (WindowQueueLock)
                            {
                                var nextvm = QuitPreparedWindowListQueue.Dequeue().DataContext as BrowserWindowViewModel;
                                if (nextvm != null)
                                {
                                    nextvm.SetClosingWindowQueue();
                                    nextvm.QuitPrepared();
                                }
                            }
                        }
                    }
                }
            }
        }

        public int GetWindowCount()
        {
            lock (WindowListLock)
            {
                return WindowList.Count;
            }
        }

        /// <summary>
        /// 名前付きパイプサーバーを停止する
        /// </summary>
        public void StopNpss()
        {
            // Disposing the server and clearing m_Npss stops StartNpss. A pending wait either
            // finds m_Npss null after WaitOne, or ends in one of the disposal or null exceptions
            // that the loop treats as a signal to stop.
            if (m_Npss != null)
            {
                if (m_Npss.IsConnected)
                {
                    m_Npss.Disconnect();
                }
                m_Npss.Dispose();
                m_Npss = null;
                Logger.WriteInfoLog("namedpipe stop");
            }
        }

        /// <summary>
        ///  SSBアプリケーション開始時に呼び出される
        /// </summary>

        private void StartNpss()
        {
            // パイプサーバーとして起動
            Logger.WriteInfoLog("namedpipe start");
            // Serves one client at a time on App.SSB2_PIPE: create a server instance, block until
            // a client connects, read text until the client closes, act on it, dispose, and
            // repeat. Wait errors from disposal end the loop. An InvalidOperationException, or a
            // connection that is not established, discards the instance and tries again.
            while (true)
            {

                // コネクションを受け付ける準備
                m_Npss = new NamedPipeServerStream(
                    App.SSB2_PIPE,
                    PipeDirection.InOut,
                    1,  // 同時接続数
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                try
                {
                    // コネクション成立まで待つ
                    var obj = m_Npss.BeginWaitForConnection(ar=> {return; }, null);
                    // The callback is empty. The thread blocks on the async wait handle instead,
                    // so StopNpss can end the wait by disposing the stream.
                    obj.AsyncWaitHandle.WaitOne();
                    // StopNpss may have run during the wait. A null field means the server was
                    // stopped.
                    if (m_Npss == null)
                    {
                        break;
                    }
                    m_Npss.EndWaitForConnection(obj);
                }
                catch (IOException ex)
                {
                    Logger.WriteErrorLog("namedpipe ended waiting connection: connection closed: " + ex.Message);
                    break;
                }
                catch (ObjectDisposedException ex)
                {
                    Logger.WriteErrorLog("namedpipe ended waiting connection: pipe closed: " + ex.Message);
                    break;
                }
                catch (AbandonedMutexException ex)
                {
                    // pipe切断時にWaitOneが起こる模様
                    Logger.WriteErrorLog("namedpipe ended waiting connection: pipe breaked: " + ex.Message);
                    break;
                }
                catch (NullReferenceException)
                {
                    // pipe切断時にWaitOneが起こる模様
                    Logger.WriteErrorLog("namedpipe ended waiting connection: pipe disposed");
                    break;
                }
                catch (InvalidOperationException ex)
                {
                    // 他のユーザーが選択したときに発生する模様
                    Logger.WriteErrorLog("_ServerStream ended waiting connection: invalid: " + ex.Message);
                    // Disposes and continues, so the next pass builds a fresh instance instead of
                    // ending the server.
                    m_Npss.Dispose();
                    continue;

                }

                // Guards against a wait that finished without a client, which would otherwise
                // reach the reader with no connection.
                if (!m_Npss.IsConnected)
                {
                    Logger.WriteErrorLog("namedpipe client not connected");

                    m_Npss.Dispose();
                    continue;
                }

                try
                {
                    // クライアントからの読み込み
                    var sb = new StringBuilder(1024);
                    var url = "";
                    Logger.WriteInfoLog("namedpipe client connected");

                    // Encoding.Unicode is UTF-16 little-endian, so the client must write text in
                    // that encoding. Disposing the StreamReader by default also disposes m_Npss.
                    using (var stream = new StreamReader(m_Npss, Encoding.Unicode))
                    {
                        while (m_Npss.IsConnected)
                        {
                            // 途中まで読み込んで切ることもできそうだから、ぜんぶは読まない
                            char[] buffer = new char[1024];
                            // Reads until Read returns 0 (the client closed) or the pipe
                            // disconnects. Each chunk holds up to 1024 chars. A 1500-char message
                            // could arrive as 1024 and then 476, and Substring keeps only the
                            // filled part of the buffer.
                            int read = stream.Read(buffer, 0, buffer.Length);

                            if (read == 0)
                            {
                                break;
                            }

                            string str = new string(buffer);
                            str = str.Substring(0, read);
                            sb.Append(str);
                        }
                        url = sb.ToString();
                    }


                    // An empty message does nothing. Text equal to
                    // BrowserProcessUtil.ServiceRestartedMessage, ignoring case, forces a quit;
                    // anything else is treated as a URL request.
                    if (!String.IsNullOrEmpty(url))
                    {
                        if (String.Compare(url, BrowserProcessUtil.ServiceRestartedMessage, true) == 0)
                        {
                            Logger.WriteInfoLog("WrappingBoxServiceRestarted Recieved.");

                            // Set on the pipe thread before dispatch, so QuitApplication skips the
                            // confirmation and goes straight to Shutdown with the ServiceRestarted
                            // code.
                            IsAppClosing = true;
                            // 強制ログアウト
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                QuitApplication(BrowserProcessExitCode.ServiceRestarted);
                            }));

                        }
                        else
                        {
                            Logger.WriteInfoLog("Custom Uri Scheme Recieved.");

                            // BeginInvoke queues the work on the UI thread, which owns the windows
                            // and view models. The pipe loop moves on to the next connection
                            // without waiting for it.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Window win = GetActiveWindow();

                                if (win == null)
                                {
                                    if (this.WindowList.Count > 0)
                                    {
                                        win = this.WindowList[0];
                                    }
                                }

                                if (win != null)
                                {
                                    // A hidden window is neither activated nor given the tab, so
                                    // the request is dropped.
                                    if (win.Visibility == Visibility.Visible)
                                    {
                                        // ウィンドウをアクティブ化
                                        this.ActivateWindow(win.Uid);

                                        // custom uri scheme
                                        if (url.StartsWith("ssg+") || url.StartsWith("http://") || url.StartsWith("https://"))
                                        {
                                            // ウィンドウにブラウザタブを生成
                                            if(url.StartsWith("ssg+"))
                                            {
                                                url = url.Substring(4);
                                            }


                                            var vm = win.DataContext as BrowserWindowViewModel;
                                            if (vm != null)
                                            {
                                                OpenNewTabEventArgs args = new OpenNewTabEventArgs(AppType.APP_BROWSER);
                                                args.IsActive = true;
                                                args.IsOpenNewWindow = false;
                                                args.Url = url;
                                                args.IsCreatedByNewWindowEvent = false;
                                                // Unlike the tab request built in OpenLocalFile,
                                                // this one sets IsUserAction.
                                                args.IsUserAction = true;

                                                vm.browser_OpenNewTab(args);
                                            }


                                        }

                                    }
                                }

                            }));

                        }

                    }


                }
                catch (ArgumentNullException ex)
                {
                    Logger.WriteErrorLog("namedpipe argument null exception : " + ex.Message);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    Logger.WriteErrorLog("namedpipe argument outofrange exception : " + ex.Message);
                }
                catch (ArgumentException ex)
                {
                    Logger.WriteErrorLog("namedpipe argument exception : " + ex.Message);
                }
                catch (IOException ex)
                {
                    Logger.WriteErrorLog("namedpipe read io exception : " + ex.Message);
                }
                catch (Exception ex)
                {
                    Logger.WriteErrorLog("namedpipe exception : " + ex.Message);
                }
                finally
                {
                    // The instance is disposed after every connection, whatever the outcome, so
                    // the next pass starts with a fresh server.
                    if (m_Npss != null)
                    {
                        try
                        {
                            m_Npss.Dispose();
                        }
                        catch (Exception ec)
                        {
                            Logger.WriteErrorLog("namedpipe Dispose exception : " + ec.Message);
                        }

                    }
                }

            }

            Logger.WriteInfoLog("namedpipe closed");
        }

        /// <summary>
        /// The window whose placement is saved on shutdown. It is set at confirmation time and
        /// falls back to the first window if still null.
        /// </summary>
        Window QuitPreparedWindow = null;
        /// <summary>
        /// Windows waiting for quit preparation. QuitApplication fills it, and QuitPrepared drains
        /// it one window per ready report.
        /// </summary>
        private Queue<BrowserWindow> QuitPreparedWindowListQueue = new Queue<BrowserWindow>();


        /// <summary>
        /// Declared after the constructor but, as a field initialiser, created before the
        /// constructor body adds the extensions.
        /// </summary>
        private List<string> ViewerAllowExtList = new List<string>();


    }
}
