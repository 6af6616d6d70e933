/*
 * Backs one tabbed browser window: Items holds its tabs, SelectedItem and ActiveApp follow the
 * chosen tab, and bound properties expose address text, security icon, zoom, navigation and
 * download state. Commands either act on the active tab or publish messages such as OpenNewTab
 * through AppManager.Instance.Messaging. The browser_* methods and three subscribed handlers feed
 * page, favicon, history, zoom, security and download events back into those properties. CreateApp
 * builds tabs; a whole window closes via SetClosingWindowQueue followed by repeated
 * ClosingPrepared or QuitPrepared calls, and Dispose drops the subscriptions the constructor made.
 */
using CsCore;
using Microsoft.Web.WebView2.Core;
using Prism.Commands;
using Prism.Mvvm;
using Dragablz;
using VALDADEX.Event;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VALDADEX
{
    public class BrowserWindowViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// WindowTitle appends this suffix to the tab header, and with no tab selected it shows the
        /// suffix with its first three characters (the " - " separator) removed.
        /// </summary>
        private const string WINDOW_TITLE_PREFIX = " - Talvora SecureBrowser";
        /// <summary>
        /// Shared by every instance; the constructor loads each icon once, on first construction,
        /// and freezes it so the same object can be used by all windows.
        /// </summary>
        private static ImageSource DefaultWebIcon;
        private static ImageSource HistoryIcon;
        private static ImageSource SettingIcon;

        /// <summary>
        /// Set by the right-button-down commands and checked by the matching right-click commands,
        /// so a travel-log popup opens only after a press and click on the same button; the popup
        /// setters reset these when the popup closes.
        /// </summary>
        private bool IsBackDown = false;
        private bool IsForwordDown = false;
        /// <summary>
        /// True only while CheckInputUrl raises SiteSeurityState, so the getter judges the typed
        /// text instead of the page's real address during that one notification.
        /// </summary>
        private bool IsCheckInputUrl = false;
        private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
        private Logger logger = AppManager.Instance.Logger;

        /// <summary>
        /// Filled by SetClosingWindowQueue with the browser tabs still to be shut down, and drained
        /// one tab per call by ClosingPrepared or QuitPrepared.
        /// </summary>
        public Queue<DragTabHeaderedItemViewModel> ClosingWindowQueue { get; set; } = new Queue<DragTabHeaderedItemViewModel>();
        /// <summary>
        /// Static, so one lock is shared by the queues of all window instances, not just this one.
        /// </summary>
        public static object ClosingWindowQueueLock = new object();

        /// <summary>
        /// Identifies this window in published message args and in AppManager lookups such as
        /// GetTabablzControl, GetBrowserWindow and CloseBrowserWindow.
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// Tabs in the order they were added; the order shown on screen comes from the tab
        /// control's ordered headers, which MoveCurrentTab and the tab list use instead.
        /// </summary>
        private ObservableCollection<DragTabHeaderedItemViewModel> _items = new ObservableCollection<DragTabHeaderedItemViewModel>();

        public ObservableCollection<DragTabHeaderedItemViewModel> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// A snapshot of the tabs in on-screen order, rebuilt each time the tab-list popup is
        /// opened.
        /// </summary>
        private ObservableCollection<DragTabHeaderedItemViewModel> _tabList = new ObservableCollection<DragTabHeaderedItemViewModel>();
        public ObservableCollection<DragTabHeaderedItemViewModel> TabList
        {
            get { return _tabList; }
        }

        private DragTabHeaderedItemViewModel _selectedItem;
        public DragTabHeaderedItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            // Moves the IsSelected flag from the old tab to the new one, then reloads address,
            // focus and zoom from the new tab and raises every toolbar property that depends on
            // ActiveApp. Setting the same tab again clears and restores its flag and still
            // refreshes everything.
            set
            {
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                SetProperty(ref _selectedItem, value);

                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                }

                // ActiveApp reads SelectedItem, so this block must follow SetProperty to see the
                // newly selected tab.
                if (ActiveApp != null)
                {
                    ActiveApp.SetFocus();
                    SourceUrl = ActiveApp.GetLocationUrl();

                    if (ActiveApp.AppTye == AppType.APP_BROWSER)
                    {
                        // Only browser tabs have a zoom level; other tab kinds show 100%.
                        ZoomRatio = ((BrowserControl)ActiveApp).GetBrowserZoomRatio();
                    }
                    else
                    {
                        ZoomRatio = 1;
                    }
                }

                //Activeプロパティの設定が終わったらナビゲートボタンなどの状態を更新する
                RaisePropertyChanged("GoBackEnabled");
                RaisePropertyChanged("GoForwardEnabled");
                RaisePropertyChanged("IsNavigating");
                RaisePropertyChanged("SiteSeurityState");
                RaisePropertyChanged("OtherEnabled");
                RaisePropertyChanged("WindowTitle");
            }
        }

        private CustomInterTabClient _tabClient = new CustomInterTabClient();
        public CustomInterTabClient TabClient
        {
            get { return _tabClient; }
            set { SetProperty(ref _tabClient, value); }
        }

        /// <summary>
        /// Null when no tab is selected or when the selected tab's content is not an
        /// AppContainerBase; most commands check this first and do nothing on null.
        /// </summary>
        public AppContainerBase ActiveApp
        {
            get
            {
                if (SelectedItem != null)
                {
                    return SelectedItem.Content as AppContainerBase;
                }

                return null;
            }
        }

        public string SourceUrl
        {
            get
            {
                if (_sourceUrl != null)
                {
                    if (_sourceUrl.StartsWith("file://"))
                    {
                        return Path.GetFileName(_sourceUrl);
                    }
                }

                return _sourceUrl;
            }

            set
            {
                // The two view variants read the active tab's address rather than this field, but
                // are raised here so bindings re-read them whenever the address changes.
                SetProperty(ref _sourceUrl, value);
                RaisePropertyChanged("SourceViewUrl");
                RaisePropertyChanged("SourceViewUrlHost");
            }
        }

        public string SourceViewUrl
        {
            get
            {
                if (ActiveApp == null)
                {
                    return "";
                }

                var tmp = ActiveApp.GetLocationUrl();
                if (string.IsNullOrEmpty(tmp))
                {
                    return "";
                }
                else
                {
                    if (tmp.StartsWith("http://"))
                    {
                        return tmp.Replace("http://", "");
                    }
                    else if (tmp.StartsWith("https://"))
                    {
                        return tmp.Replace("https://", "");
                    }
                    else if (tmp.StartsWith("edge://"))
                    {
                        return tmp.Replace("edge://", "");
                    }
                    else if (tmp.StartsWith("file://"))
                    {
                        return Path.GetFileName(tmp);
                    }
                    else
                    {
                        return tmp;
                    }
                }
            }
        }

        public string SourceViewUrlHost
        {
            get
            {
                if (ActiveApp == null)
                {
                    return "";
                }

                var tmp = ActiveApp.GetLocationUrl();
                if (string.IsNullOrEmpty(tmp))
                {
                    return "";
                }
                else
                {
                    Uri uri = null;
                    if (Uri.TryCreate(tmp, UriKind.Absolute, out uri))
                    {
                        if (uri == null)
                        {
                            return "";
                        }

                        string host = uri.Host;
                        if (host.StartsWith("http://"))
                        {
                            return host.Replace("http://", "");
                        }
                        else if (host.StartsWith("https://"))
                        {
                            return host.Replace("https://", "");
                        }
                        else if (host.StartsWith("edge://"))
                        {
                            return host.Replace("edge://", "");
                        }
                        else
                        {
                            return uri.Host;
                        }
                    }

                    return "";
                }
            }
        }

        private bool _isTabListOpened;
        public bool IsTabListOpened
        {
            get { return _isTabListOpened; }
            set { SetProperty(ref _isTabListOpened, value); }
        }

        /// <summary>
        /// False for any non-browser tab; for a browser tab it mirrors CanBack and is re-raised by
        /// SelectedItem and browser_HistoryChanged.
        /// </summary>
        public bool GoBackEnabled
        {
            get
            {
                if (ActiveApp == null || ActiveApp.AppTye != AppType.APP_BROWSER)
                {
                    return false;
                }
                return ((BrowserControl)ActiveApp).CanBack;
            }
        }

        private bool _isBackTravelLogListOpened;
        public bool IsBackTravelLogListOpened
        {
            get { return _isBackTravelLogListOpened; }
            // Closing the popup also clears IsBackDown, so the next right click needs a fresh
            // right-button press.
            set { if (value == false) IsBackDown = false; SetProperty(ref _isBackTravelLogListOpened, value); }
        }

        /// <summary>
        /// BackRightClick replaces this collection with a new instance rather than filling it, so
        /// the change only reaches bindings through the notification raised in SetTravelListIcon.
        /// </summary>
        private ObservableCollection<TravelLogDataViewModel> _backLogList = new ObservableCollection<TravelLogDataViewModel>();
        public ObservableCollection<TravelLogDataViewModel> BackLogList
        {
            get { return _backLogList; }
        }

        public bool GoForwardEnabled
        {
            get
            {
                if (ActiveApp == null || ActiveApp.AppTye != AppType.APP_BROWSER)
                {
                    return false;
                }
                return ((BrowserControl)ActiveApp).CanForward;
            }
        }

        private ObservableCollection<TravelLogDataViewModel> _forwordLogList = new ObservableCollection<TravelLogDataViewModel>();
        public ObservableCollection<TravelLogDataViewModel> ForwordLogList
        {
            get { return _forwordLogList; }
        }

        private bool _isForwordTravelLogListOpened;
        public bool IsForwordTravelLogListOpened
        {
            get { return _isForwordTravelLogListOpened; }
            // Closing the popup also clears IsForwordDown, so the next right click needs a fresh
            // right-button press.
            set { if (value == false) IsForwordDown = false; SetProperty(ref _isForwordTravelLogListOpened, value); }
        }

        private TravelLogDataViewModel _selectedTravelLogItem;
        public TravelLogDataViewModel SelectedTravelLogItem
        {
            get { return _selectedTravelLogItem; }
            set { SetProperty(ref _selectedTravelLogItem, value); }
        }

        /// <summary>
        /// True only when a browser tab is active; used to enable page-level actions that make no
        /// sense for setting, about or history tabs.
        /// </summary>
        public bool OtherEnabled
        {
            get
            {
                if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// One list owned by AppManager, so every window shows the same downloads.
        /// </summary>
        public ObservableCollection<DownloadItemViewModel> DownloadItemList
        {
            get
            {
                return AppManager.Instance.DownloadItemList;
            }
        }

        /// <summary>
        /// Holds one of the AppManager DL_STATE_* values; DownloadProgressCanged moves it between
        /// them.
        /// </summary>
        private int _downloadStatus = AppManager.DL_STATE_NONE;
        public int DownloadStatus
        {
            get { return _downloadStatus; }
            set { SetProperty(ref _downloadStatus, value); }
        }

        private int _downloadCurrentRatio;
        public int DownloadCurrentRatio
        {
            get { return _downloadCurrentRatio; }
            set { SetProperty(ref _downloadCurrentRatio, value); }
        }

        /// <summary>
        /// True while the active browser tab can stop, i.e. a load is under way; refreshed by the
        /// loading and loaded callbacks.
        /// </summary>
        public bool IsNavigating
        {
            get
            {
                if (ActiveApp == null || ActiveApp.AppTye != AppType.APP_BROWSER)
                {
                    return false;
                }
                return ((BrowserControl)ActiveApp).CanStop;
            }
        }

        public SiteStateIcon SiteSeurityState
        {
            // Checks run in a fixed order: typed text first, then no tab, setting and history
            // tabs, empty or file addresses, plain http, and last the tab's trust result. For
            // example an http page reports Insecure even if IsTrustSite is true, because that
            // check comes first.
            get
            {
                //入力中のアドレスをチェックする
                if (IsCheckInputUrl)
                {
                    string url = SourceUrl;
                    // CheckUrl decides between URL and search text; typed "example.com" shows the
                    // web icon, typed "some words" the search icon.
                    if (SysUtil.CheckUrl(SourceUrl, out url))
                    {
                        return SiteStateIcon.Web;
                    }
                    else
                    {
                        return SiteStateIcon.Search;
                    }
                }

                if (ActiveApp == null)
                {
                    return SiteStateIcon.None;
                }

                if (ActiveApp.AppTye == AppType.APP_SETTING)
                {
                    return SiteStateIcon.Setting;
                }
                else if (ActiveApp.AppTye == AppType.APP_HISTORY)
                {
                    return SiteStateIcon.History;
                }

                string url_tmp = ActiveApp.GetLocationUrl();
                if (string.IsNullOrEmpty(url_tmp) || url_tmp.ToLower().StartsWith("file://"))
                {
                    return SiteStateIcon.None;
                }

                if (url_tmp.ToLower().StartsWith("http://"))
                {
                    return SiteStateIcon.Insecure;
                }

                if (ActiveApp.IsTrustSite == true)
                {
                    return SiteStateIcon.Secure;
                }
                else if (ActiveApp.IsTrustSite == false)
                {
                    return SiteStateIcon.Error;
                }

                // Reached when IsTrustSite is neither true nor false.
                return SiteStateIcon.Unknown;
            }
        }

        private bool _isCertStateOpened = false;
        public bool IsCertStateOpened
        {
            get { return _isCertStateOpened; }
            set { SetProperty(ref _isCertStateOpened, value); }
        }

        private double _zoomRatio = 1;
        public double ZoomRatio
        {
            // Stored as a factor but exposed as a rounded percentage: a stored 1.25 reads back as
            // 125, and 0.333 reads back as 33. The setter takes the factor.
            get { return Math.Round(_zoomRatio * 100); }
            set { SetProperty(ref _zoomRatio, value); }
        }

        public string UserName
        {
            get
            {
                // With no name parts the user id is shown; with one part the joined string is
                // trimmed, so a surname alone gives just the surname without a trailing space.
                if (AppManager.Instance.UserInfo != null)
                {
                    if (string.IsNullOrEmpty(AppManager.Instance.UserInfo.Surname) && string.IsNullOrEmpty(AppManager.Instance.UserInfo.GivenName))
                    {
                        return AppManager.Instance.UserInfo.UserId;
                    }
                    else
                    {
                        return (AppManager.Instance.UserInfo.Surname + " " + AppManager.Instance.UserInfo.GivenName).Trim();
                    }
                }
                return "Unknown";
            }
        }

        public string Mail
        {
            get
            {
                if (AppManager.Instance.UserInfo != null
                    && !string.IsNullOrEmpty(AppManager.Instance.UserInfo.Mail))
                {
                    return AppManager.Instance.UserInfo.Mail;
                }
                // Shown in place of an empty or unknown mail address.
                return " -";
            }
        }

        private bool _addressEnabled;
        public bool AddressEnabled
        {
            get { return _addressEnabled; }
            set { SetProperty(ref _addressEnabled, value); }
        }

        public string WindowTitle
        {
            get
            {
                if (SelectedItem != null)
                {
                    return SelectedItem.Header?.ToString() + WINDOW_TITLE_PREFIX;
                }
                // Substring(3) removes the leading " - " so the title is the suffix alone when no
                // tab is selected.
                return WINDOW_TITLE_PREFIX.Substring(3);
            }
        }
        private bool _isFullScreen;
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set { SetProperty(ref _isFullScreen, value); }
        }

        #region コマンド定義
        public DelegateCommand AddNewTab { get; }

        public DelegateCommand GoBackCommand { get; }

        public DelegateCommand GoForwordCommand { get; }

        public DelegateCommand GoHomeCommand { get; }

        public DelegateCommand ReloadCommand { get; }

        public DelegateCommand StopCommand { get; }

        public DelegateCommand<string> NavigateCommand { get; }

        public DelegateCommand TabListOpenCommand { get; }

        public DelegateCommand<string> SelectTabCommand { get; }

        public DelegateCommand OpenDownloadFileListCommand { get; }

        public DelegateCommand OpenNewWindowCommand { get; }

        public DelegateCommand FindInPageCommand { get; }

        public DelegateCommand PrintPageCommand { get; }

        public DelegateCommand HistoryCommand { get; }

        public DelegateCommand SettingCommand { get; }

        public DelegateCommand AboutCommand { get; }

        public DelegateCommand ShowCertStateCommand { get; }

        public DelegateCommand ShowCertInfoCommand { get; }

        public DelegateCommand ZoomCommand { get; }

        public DelegateCommand AddInNewTabOtherCommand { get; }

        public DelegateCommand OpenNewWindowOtherCommand { get; }

        public DelegateCommand CopyUrlCommand { get; }

        public DelegateCommand BackButtonRightDownCommand { get; }

        public DelegateCommand BackRightClickCommand { get; }

        public DelegateCommand ForwordButtonRightDownCommand { get; }

        public DelegateCommand ForwodRightClickCommand { get; }

        public DelegateCommand<string> GoTravelLogCommand { get; }

        public DelegateCommand QuitCommand { get; }

        public DelegateCommand ZoomOutCommand { get; }

        public DelegateCommand ZoomUpCommand { get; }

        public DelegateCommand LogoutCommand { get; }

        public DelegateCommand ResetUrlCommand { get; }
        #endregion

        /// <summary>
        /// Loads the shared icons if needed, binds every command to its handler, subscribes to
        /// three AppManager messages and copies the current download state. The isDebug argument is
        /// not read here.
        /// </summary>
        public BrowserWindowViewModel(bool isDebug = false)
        {
            //デフォルトのIconデータを作っておく
            if (DefaultWebIcon == null)
            {
                // Pack URI into the application's own resources; frozen so the image can be shared
                // across threads and windows.
                DefaultWebIcon = new ImageSourceConverter().ConvertFrom(string.Format("pack://application:,,,/{0}", "Resources/Images/icon_globe.png")) as ImageSource;
                DefaultWebIcon.Freeze();
            }

            if (HistoryIcon == null)
            {
                HistoryIcon = new ImageSourceConverter().ConvertFrom(string.Format("pack://application:,,,/{0}", "Resources/Images/icon_history.png")) as ImageSource;
                HistoryIcon.Freeze();
            }

            if (SettingIcon == null)
            {
                SettingIcon = new ImageSourceConverter().ConvertFrom(string.Format("pack://application:,,,/{0}", "Resources/Images/icon_setting.png")) as ImageSource;
                SettingIcon.Freeze();
            }

            AddNewTab = new DelegateCommand(ExecuteAddNewTab);
            GoBackCommand = new DelegateCommand(ExecuteGoBackCommand);
            GoForwordCommand = new DelegateCommand(ExecuteGoForwordCommand);
            GoHomeCommand = new DelegateCommand(ExecuteGoHomeCommand);
            ReloadCommand = new DelegateCommand(ExecuteReloadCommand);
            StopCommand = new DelegateCommand(ExecuteStopCommand);
            NavigateCommand = new DelegateCommand<string>(ExecuteNavigateCommand);
            TabListOpenCommand = new DelegateCommand(ExecuteTabListOpenCommand);
            SelectTabCommand = new DelegateCommand<string>(ExecuteSelectTabCommand);
            OpenDownloadFileListCommand = new DelegateCommand(ExecuteOpenDownloadFileList);
            OpenNewWindowCommand = new DelegateCommand(ExecuteOpenNewWindow);
            FindInPageCommand = new DelegateCommand(ExecuteFindInPage);
            PrintPageCommand = new DelegateCommand(ExecutePrintPage);
            HistoryCommand = new DelegateCommand(ExecuteHistory);
            SettingCommand = new DelegateCommand(ExecuteSetting);
            AboutCommand = new DelegateCommand(ExecuteAbout);
            ShowCertStateCommand = new DelegateCommand(ShowCertState);
            ShowCertInfoCommand = new DelegateCommand(ShowCertInfo);
            ZoomCommand = new DelegateCommand(ResetZoomRatio);
            AddInNewTabOtherCommand = new DelegateCommand(AddInNewTabOther);
            OpenNewWindowOtherCommand = new DelegateCommand(OpenNewWindowOther);
            CopyUrlCommand = new DelegateCommand(CopyUrl);
            BackButtonRightDownCommand = new DelegateCommand(BackButtonRightDown);
            BackRightClickCommand = new DelegateCommand(BackRightClick);
            ForwordButtonRightDownCommand = new DelegateCommand(ForwordButtonRightDown);
            ForwodRightClickCommand = new DelegateCommand(ForwodRightClick);
            GoTravelLogCommand = new DelegateCommand<string>(GoTravelLog);
            QuitCommand = new DelegateCommand(ExecuteQuit);
            ZoomOutCommand = new DelegateCommand(ZoomOut);
            ZoomUpCommand = new DelegateCommand(ZoomUp);
            LogoutCommand = new DelegateCommand(ExecuteLogout);
            ResetUrlCommand = new DelegateCommand(ResetSourseUrl);

            // These handlers run for messages about any tab in any window, so each one filters by
            // the active tab's Uid where that matters.
            AppManager.Instance.Messaging.DownloadProgressCanged.Subscribe(DownloadProgressCanged);
            AppManager.Instance.Messaging.SecurityStateChanged.Subscribe(SecurityStateChanged);
            AppManager.Instance.Messaging.ZoomChanged.Subscribe(ZoomChanged);

            // A window opened after a finished download starts with a full progress bar instead of
            // zero.
            DownloadStatus = AppManager.Instance.DownloadStatus;
            if (DownloadStatus == AppManager.DL_STATE_COMPLETE)
            {
                DownloadCurrentRatio = 100;
            }
        }

        /// <summary>
        /// Removes the same three handlers the constructor added; until it runs, download, security
        /// and zoom messages keep reaching this instance.
        /// </summary>
        public void Dispose()
        {
            AppManager.Instance.Messaging.DownloadProgressCanged.Unsubscribe(DownloadProgressCanged);
            AppManager.Instance.Messaging.SecurityStateChanged.Unsubscribe(SecurityStateChanged);
            AppManager.Instance.Messaging.ZoomChanged.Unsubscribe(ZoomChanged);
        }

        /// <summary>
        /// Forwards a key press to whoever handles BrowserKeyDown for the active tab, and marks the
        /// WPF event handled if a subscriber set Handled on the args before Publish returned.
        /// </summary>
        public void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ActiveApp != null)
            {
                BrowserKeyDownEventArgs arg = new BrowserKeyDownEventArgs();
                arg.Uid = ActiveApp.Uid;
                arg.DownKey = e.Key;
                // Compared with equality, so each flag is true only when that modifier is the sole
                // one held; Ctrl+Shift leaves all three false.
                arg.IsCtrlDown = (Keyboard.Modifiers == ModifierKeys.Control);
                arg.IsShiftDown = (Keyboard.Modifiers == ModifierKeys.Shift);
                arg.IsAltDown = (Keyboard.Modifiers == ModifierKeys.Alt);
                arg.FromOther = true;
                AppManager.Instance.Messaging.BrowserKeyDown.Publish(arg);
                e.Handled = arg.Handled;
            }
        }

        /// <summary>
        /// Tells the active browser tab that the window moved; other tab kinds are not notified.
        /// </summary>
        public void WindowLocationChanged(object sender, EventArgs e)
        {
            if (ActiveApp != null && ActiveApp is BrowserControl)
            {
                ((BrowserControl)ActiveApp).NotifyLocationChanged();
            }
        }

        /// <summary>
        /// Does not create the tab itself: it publishes OpenNewTab carrying this window's Uid and
        /// the home URL, and browser_OpenNewTab turns such args into a tab through CreateApp.
        /// </summary>
        public void ExecuteAddNewTab()
        {
            OpenNewTabEventArgs arg = new OpenNewTabEventArgs(AppType.APP_BROWSER, "", true, false);
            arg.Uid = this.Uid;
            arg.IsCreatedByNewWindowEvent = false;
            arg.IsActive = true;
            arg.Url = AppManager.Instance.HomeWELRITRAUrl;
            AppManager.Instance.Messaging.OpenNewTab.Publish(arg);
        }

        void ExecuteGoBackCommand()
        {
            if (ActiveApp != null)
            {
                ActiveApp.GoBack();
            }
        }

        void ExecuteGoForwordCommand()
        {
            if (ActiveApp != null)
            {
                ActiveApp.GoForward();
            }
        }

        /// <summary>
        /// Works for any active tab kind, since NavigateUrl is called on the base type.
        /// </summary>
        void ExecuteGoHomeCommand()
        {
            if (ActiveApp != null)
            {
                ActiveApp.NavigateUrl(AppManager.Instance.HomeWELRITRAUrl);
            }
        }

        void ExecuteReloadCommand()
        {
            if (ActiveApp != null && ActiveApp is BrowserControl)
            {
                ActiveApp.GoRefresh();
            }
        }

        void ExecuteStopCommand()
        {
            if (ActiveApp != null && ActiveApp is BrowserControl)
            {
                ActiveApp.GoStop();
            }
        }

        /// <summary>
        /// Browser tabs navigate if CheckUrl accepts the text, and otherwise search for the text
        /// CheckUrl returned, minus a leading "?" (so "?weather" searches "weather"). A setting tab
        /// is first replaced by a new browser in the same header. Other tab kinds ignore the
        /// request.
        /// </summary>
        void ExecuteNavigateCommand(string url)
        {
            if (ActiveApp != null)
            {
                if (ActiveApp.AppTye == AppType.APP_BROWSER)
                {
                    string pageUrl = "";
                    //WebページのURLならそのまま次のページへナビゲートさせる
                    if (SysUtil.CheckUrl(url, out pageUrl))
                    {
                        // The original text is navigated, not the pageUrl that CheckUrl produced.
                        ActiveApp.NavigateUrl(url);
                    }
                    else
                    {
                        //URLのフォーマットでなかったらデフォルトの検索キーワードで検索を行う
                        if (pageUrl.StartsWith("?"))
                        {
                            pageUrl = pageUrl.Substring(1);
                        }
                        ((BrowserControl)ActiveApp).SearchStart(pageUrl);
                    }
                }
                else if (ActiveApp.AppTye == AppType.APP_SETTING)
                {
                    if (SelectedItem != null)
                    {
                        //Webページのアプリケーションに入れ替える
                        BrowserControl newApp = new BrowserControl();

                        // Content is cleared before header and uid change so the settings control
                        // is detached before the new browser is assigned; afterwards ActiveApp
                        // returns the new browser because it reads SelectedItem.Content.
                        SelectedItem.Content = null;
                        SelectedItem.Header = Properties.Resources.lblNewtab;
                        SelectedItem.HeaderIcon = DefaultWebIcon;
                        SelectedItem.uid = newApp.Uid;
                        SelectedItem.Content = newApp;

                        //WebページのURLならそのまま次のページへナビゲートさせる
                        string pageUrl = "";
                        if (SysUtil.CheckUrl(url, out pageUrl))
                        {
                            ActiveApp.NavigateUrl(url);
                        }
                        else
                        {
                            //URLのフォーマットでなかったらデフォルトの検索キーワードで検索を行う
                            if (pageUrl.StartsWith("?"))
                            {
                                pageUrl = pageUrl.Substring(1);
                            }
                            ((BrowserControl)ActiveApp).SearchStart(pageUrl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds TabList from the tab control's on-screen order and opens the popup. With no
        /// tabs found it adds a placeholder headed "Empty" so the popup is never blank; that
        /// placeholder has no uid assigned.
        /// </summary>
        void ExecuteTabListOpenCommand()
        {
            TabList.Clear();

            var tabablzControl = AppManager.Instance.GetTabablzControl(this.Uid);
            if (tabablzControl != null)
            {
                var orders = tabablzControl.GetOrderedHeaders().ToList();
                if (orders != null && orders.Count > 0)
                {
                    foreach (var v in tabablzControl.GetOrderedHeaders().ToList())
                    {
                        var item = v.DataContext as DragTabHeaderedItemViewModel;
                        if (item != null)
                        {
                            TabList.Add(item);
                        }
                    }
                }
            }

            if (TabList.Count == 0)
            {
                DragTabHeaderedItemViewModel newItem = new DragTabHeaderedItemViewModel();
                newItem.HeaderIcon = null;
                newItem.Header = "Empty";
                TabList.Add(newItem);
            }

            RaisePropertyChanged("TabList");
            IsTabListOpened = true;
        }

        /// <summary>
        /// An unknown uid leaves the selection as it is, but the popup is closed either way.
        /// </summary>
        void ExecuteSelectTabCommand(string uid)
        {
            var selectedItem = Items.FirstOrDefault(p => p.uid == uid);
            if (selectedItem != null)
            {
                SelectedItem = selectedItem;
            }

            IsTabListOpened = false;
        }

        public void ExecuteOpenDownloadFileList()
        {
            OpenFileBrowseListEventArgs args = new OpenFileBrowseListEventArgs();
            args.Uid = this.Uid;
            AppManager.Instance.Messaging.OpenFileBrowseList.Publish(args);
        }

        /// <summary>
        /// Unlike ExecuteAddNewTab, the args carry the active tab's Uid, not the window's, and stay
        /// without a Uid when no container tab is selected.
        /// </summary>
        public void ExecuteOpenNewWindow()
        {
            OpenNewTabEventArgs arg = new OpenNewTabEventArgs(AppType.APP_BROWSER);
            arg.IsActive = true;
            arg.IsOpenNewWindow = true;
            arg.Url = AppManager.Instance.HomeWELRITRAUrl;

            if (SelectedItem != null)
            {
                AppContainerBase app = SelectedItem.Content as AppContainerBase;
                if (app != null)
                {
                    arg.Uid = app.Uid;
                }
            }

            AppManager.Instance.Messaging.OpenNewTab.Publish(arg);
        }

        public void ExecuteFindInPage()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                ((BrowserControl)ActiveApp).ShowFindDialog();
            }
        }

        public void ExecutePrintPage()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                ((BrowserControl)ActiveApp).PrintWebPage();
            }
        }

        /// <summary>
        /// Only closes both travel-log popups and clears both right-button flags.
        /// </summary>
        public void ExecuteHistory()
        {
            IsBackDown = false;
            IsBackTravelLogListOpened = false;
            IsForwordDown = false;
            IsForwordTravelLogListOpened = false;
        }

        /// <summary>
        /// Setting and about pages are requested as tabs through OpenNewTab, and CreateApp builds
        /// both from the settings control.
        /// </summary>
        void ExecuteSetting()
        {
            OpenNewTabEventArgs arg = new OpenNewTabEventArgs(AppType.APP_SETTING, "", true, false);
            arg.Uid = this.Uid;
            arg.IsCreatedByNewWindowEvent = false;

            AppManager.Instance.Messaging.OpenNewTab.Publish(arg);
        }

        void ExecuteAbout()
        {
            OpenNewTabEventArgs arg = new OpenNewTabEventArgs(AppType.APP_ABOUT, "", true, false);
            arg.Uid = this.Uid;
            arg.IsCreatedByNewWindowEvent = false;

            AppManager.Instance.Messaging.OpenNewTab.Publish(arg);
        }

        /// <summary>
        /// The address is reset first so SourceViewUrlHost reflects the loaded page, not half-typed
        /// text. The popup width is adjusted only when it is about to open; each call toggles the
        /// popup.
        /// </summary>
        void ShowCertState()
        {
            ResetSourseUrl();

            if (_isCertStateOpened == false)
            {
                BrowserWindow window = AppManager.Instance.GetBrowserWindow(this.Uid) as BrowserWindow;
                if (window != null)
                {
                    window.AdjustCertPopWidth(SourceViewUrlHost);
                }
            }

            IsCertStateOpened = !_isCertStateOpened;
        }

        /// <summary>
        /// Closes the certificate popup before the browser shows its own certificate dialog.
        /// </summary>
        void ShowCertInfo()
        {
            IsCertStateOpened = false;
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                ((BrowserControl)ActiveApp).ShowCertificateDialog();
            }
        }

        /// <summary>
        /// Sets the factor back to 1; the displayed ZoomRatio changes when the tab reports it
        /// through ZoomChanged.
        /// </summary>
        void ResetZoomRatio()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                ((BrowserControl)ActiveApp).SetBrowserZoomRatio(1);
            }
        }

        /// <summary>
        /// Reopens the active browser tab's current address in a new tab of the same window;
        /// OpenNewWindowOther does the same in a new window.
        /// </summary>
        void AddInNewTabOther()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER && SelectedItem!= null)
            {
                OpenInNew(SelectedItem, false);
            }
        }

        void OpenNewWindowOther()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER && SelectedItem != null)
            {
                OpenInNew(SelectedItem, true);
            }
        }

        void CopyUrl()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                // The second argument is passed to SysUtil.TrySetObjectToClipboad as given.
                SysUtil.TrySetObjectToClipboad(ActiveApp.GetLocationUrl(), 5);
            }
        }

        void BackButtonRightDown()
        {
            IsBackDown = true;
        }

        /// <summary>
        /// On the first click after a right press it fetches the back history from the browser and
        /// opens the popup if it has entries; a click while the popup is open closes it. An empty
        /// history leaves the list cleared and the popup shut.
        /// </summary>
        async void BackRightClick()
        {
            if (IsBackDown == true)
            {
                if (IsBackTravelLogListOpened == false)
                {
                    if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
                    {
                        _backLogList.Clear();
                        var logEntries = await ((BrowserControl)ActiveApp).GetHistory(true);
                        if (logEntries.Count > 0)
                        {
                            // The fetched collection replaces the field, so the file-name cleanup
                            // and icon loading below work on it and SetTravelListIcon raises
                            // BackLogList for the bound list.
                            _backLogList = logEntries;
                            CheckLocalDirHistory(_backLogList);
                            SetTravelListIcon(true);
                            IsBackTravelLogListOpened = (_backLogList.Count > 0);
                        }
                    }
                }
                else
                {
                    IsBackTravelLogListOpened = false;
                }
            }
        }

        void ForwordButtonRightDown()
        {
            IsForwordDown = true;
        }

        /// <summary>
        /// Same flow as BackRightClick, using the forward history and the forward list and popup.
        /// </summary>
        async void ForwodRightClick()
        {
            if (IsForwordDown == true)
            {
                if (IsForwordTravelLogListOpened == false)
                {
                    if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
                    {
                        _forwordLogList.Clear();
                        var logEntries = await ((BrowserControl)ActiveApp).GetHistory(false);
                        if (logEntries.Count > 0)
                        {
                            _forwordLogList = logEntries;
                            CheckLocalDirHistory(_forwordLogList);
                            SetTravelListIcon(false);
                            IsForwordTravelLogListOpened = (_forwordLogList.Count > 0);
                        }
                    }
                }
                else
                {
                    IsForwordTravelLogListOpened = false;
                }
            }
        }

        /// <summary>
        /// Navigates by the selected entry's NavigationId; the url argument is not used for
        /// navigation. Both popups and flags are reset even when no entry was selected or the tab
        /// is not a browser.
        /// </summary>
        async void GoTravelLog(string url)
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER && SelectedTravelLogItem != null)
            {
                await ((BrowserControl)ActiveApp).GoHistoryEntry(SelectedTravelLogItem.NavigationId);
            }
            IsBackDown = false;
            IsBackTravelLogListOpened = false;
            IsForwordDown = false;
            IsForwordTravelLogListOpened = false;
        }

        void ExecuteQuit()
        {
            AppManager.Instance.QuitApplication(BrowserProcessExitCode.Quit);
        }

        void ExecuteLogout()
        {
            AppManager.Instance.QuitApplication(BrowserProcessExitCode.Logout);
        }

        void ZoomOut()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                ((BrowserControl)ActiveApp).ChangeZoomRatio(false);
            }
        }

        void ZoomUp()
        {
            if (ActiveApp != null && ActiveApp.AppTye == AppType.APP_BROWSER)
            {
                ((BrowserControl)ActiveApp).ChangeZoomRatio(true);
            }
        }

        /// <summary>
        /// Closingイベントを設定するために使用する
        /// </summary>
        public ItemActionCallback ClosingTabItemHandler
        {
            get
            {
                return ClosingTabItemHandlerImpl;
            }
        }

        /// <summary>
        /// Last tab of the last window: the close is cancelled and the application quits instead. A
        /// browser tab not yet prepared is kept open and sent to BROWSER_CLOSE_URL; once its
        /// PrepareClosing is true a later close takes the else branch. Other tabs publish TabClosed
        /// at once.
        /// </summary>
        private void ClosingTabItemHandlerImpl(ItemActionCallbackArgs<TabablzControl> args)
        {
            if (AppManager.Instance.GetWindowCount() == 1 && Items.Count == 1)
            {
                args.Cancel();
                AppManager.Instance.QuitApplication(BrowserProcessExitCode.Quit);
            }
            else
            {
                var tabHeader = args.DragablzItem.DataContext as DragTabHeaderedItemViewModel;
                var appContainer = tabHeader.Content as AppContainerBase;
                if (tabHeader != null && appContainer != null)
                {
                    if (appContainer.PrepareClosing == false && appContainer.AppTye == AppType.APP_BROWSER)
                    {
                        // Cancelling keeps the tab on screen until the page has been navigated to
                        // the close URL.
                        args.Cancel();
                        appContainer.NavigateUrlDirect(BrowserControl.BROWSER_CLOSE_URL);
                    }
                    else
                    {
                        //クローズページを送ったものはイベントを発生させて閉じるタブのオブジェクトをメモリ上から除去する
                        TabClosedEventArgs closedArgs = new TabClosedEventArgs(tabHeader.uid);
                        AppManager.Instance.Messaging.TabClosed.Publish(closedArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand for tabs not created from a WebView2 new-window request.
        /// </summary>
        void CreateApp(AppType type, string initSource, bool isSelected)
        {
            CreateApp(type, initSource, isSelected, null, null);
        }

        /// <summary>
        /// Builds the control for the requested type, wraps it in a header with the tab's uid, adds
        /// it to Items and selects it if asked. The deferral and new-window args go only to
        /// BrowserControl; setting and about tabs ignore them and any initSource. Unknown types add
        /// nothing.
        /// </summary>
        void CreateApp(AppType type, string initSource, bool isSelected, CoreWebView2Deferral def, CoreWebView2NewWindowRequestedEventArgs arg)
        {
            if (type == AppType.APP_BROWSER)
            {
                BrowserControl browser = new BrowserControl(def, arg);
                DragTabHeaderedItemViewModel tabHeader = new DragTabHeaderedItemViewModel();
                tabHeader.Header = Properties.Resources.lblNewtab;
                tabHeader.HeaderIcon = DefaultWebIcon;
                tabHeader.Content = browser;
                tabHeader.uid = browser.Uid;
                // Added before selection so SelectedItem points at a tab already in Items.
                this.Items.Add(tabHeader);
                tabHeader.IsSelected = isSelected;

                if (isSelected)
                {
                    SelectedItem = tabHeader;
                }

                //指定されたURLでナビゲートさせる
                if (!string.IsNullOrEmpty(initSource))
                {
                    browser.NavigateUrl(initSource);
                }

                //タブが選択中の時以外は強制的にブラウザを描画させて操作できるようにする
                if (isSelected == false)
                {
                    // A background tab is never shown, so it is laid out once off-screen to make
                    // the browser usable before first display.
                    ForceLayoutBrowser(browser);
                }
            }
            else if (type == AppType.APP_SETTING)
            {
                SettingControl setting = new SettingControl();
                // Setting and about tabs share one control and header; only the page type passed
                // to the view model differs.
                ViewModels.SettingControlViewModel vm = new ViewModels.SettingControlViewModel(SettingPageType.ConnectionStatus);
                setting.DataContext = vm;

                DragTabHeaderedItemViewModel tabHeader = new DragTabHeaderedItemViewModel();
                tabHeader.Header = Resources.ItemResource.Setting;
                tabHeader.HeaderIcon = SettingIcon;
                tabHeader.Content = setting;
                tabHeader.uid = setting.Uid;
                this.Items.Add(tabHeader);
                tabHeader.IsSelected = isSelected;

                if (isSelected)
                {
                    SelectedItem = tabHeader;
                }
            }
            else if (type == AppType.APP_ABOUT)
            {
                SettingControl setting = new SettingControl();
                ViewModels.SettingControlViewModel vm = new ViewModels.SettingControlViewModel(SettingPageType.About);
                setting.DataContext = vm;

                DragTabHeaderedItemViewModel tabHeader = new DragTabHeaderedItemViewModel();
                tabHeader.Header = Resources.ItemResource.Setting;
                tabHeader.HeaderIcon = SettingIcon;
                tabHeader.Content = setting;
                tabHeader.uid = setting.Uid;
                this.Items.Add(tabHeader);
                tabHeader.IsSelected = isSelected;

                if (isSelected)
                {
                    SelectedItem = tabHeader;
                }
            }
        }

        /// <summary>
        /// Hosts the control for an instant in a borderless 1x1 window placed at (-10000, -10000)
        /// and hidden from the taskbar, so it is laid out without appearing. Content is cleared
        /// before Close so the control is released and can be hosted by its tab.
        /// </summary>
        void ForceLayoutBrowser(AppContainerBase app)
        {
            Window window = new Window();
            window.WindowStyle = WindowStyle.None;
            window.Width = 1.0d;
            window.Height = 1.0d;
            window.ShowInTaskbar = false;
            window.Left = -10000;
            window.Top = -10000;
            window.Content = app;
            window.Show();
            window.Content = null;
            window.Close();
        }

        /// <summary>
        /// Entry point for OpenNewTab requests routed to this window; all fields go straight
        /// through to CreateApp.
        /// </summary>
        public void browser_OpenNewTab(OpenNewTabEventArgs e)
        {
            CreateApp(e.AppType, e.Url, e.IsActive, e.Deferral, e.Args);
        }

        public void browser_WebpageLoading(string uid)
        {
            RaisePropertyChanged("IsNavigating");
        }

        /// <summary>
        /// The toolbar refreshes only if the finished page is the active tab's. An empty or
        /// unparsable URL clears that tab's icon and loading flag and returns; otherwise the header
        /// becomes the page title, or the URL when the title is empty.
        /// </summary>
        public void browser_WebpageLoaded(WebpageLoadedEventArgs e)
        {
            if (ActiveApp != null && ActiveApp.Uid == e.Uid)
            {
                RaisePropertyChanged("IsNavigating");
                RaisePropertyChanged("SiteSeurityState");
            }

            Uri uri;
            // RelativeOrAbsolute accepts most non-empty strings, so in practice mostly empty URLs
            // take the warning path.
            bool isValid = Uri.TryCreate(e.PageUrl, UriKind.RelativeOrAbsolute, out uri);

            var target = Items.FirstOrDefault(p => p.uid == e.Uid);
            if (string.IsNullOrEmpty(e.PageUrl) || !isValid)
            {
                logger.WriteWarnLog("invalid url.[{0}]", e.PageUrl);

                if (target != null)
                {
                    target.HeaderIcon = null;
                    target.IsLoading = false;
                }

                return;
            }
            else
            {
                //読み込んでいるページのタイトルに変更する
                if (target != null)
                {
                    if (string.IsNullOrEmpty(e.PageTitle))
                    {
                        target.Header = e.PageUrl;
                    }
                    else
                    {
                        target.Header = e.PageTitle;
                    }

                    // Only the selected tab gets focus back, so a background page finishing does
                    // not steal focus.
                    if (string.Compare(target.uid, SelectedItem.uid) == 0)
                    {
                        ActiveApp.SetFocus();
                    }
                }
            }
            if (target != null)
            {
                target.IsLoading = false;
            }
        }

        /// <summary>
        /// Falls back to the default globe icon when there is no stream or BitmapFrame.Create
        /// throws on it; a message for an unknown uid changes nothing.
        /// </summary>
        public void browser_GetFaviconCompleted(GetFaviconCompletedEventArgs e)
        {
            //読み込んでいるページのアイコンに変更する
            var target = Items.FirstOrDefault(p => p.uid == e.Uid);
            if (target != null)
            {
                if (e.FaviconStream != null)
                {
                    try
                    {
                        target.HeaderIcon = BitmapFrame.Create(e.FaviconStream);
                    }
                    catch
                    {
                        target.HeaderIcon = DefaultWebIcon;
                    }
                }
                else
                {
                    target.HeaderIcon = DefaultWebIcon;
                }
            }
        }

        /// <summary>
        /// Ignores address changes from background tabs so the address bar follows only the active
        /// one.
        /// </summary>
        public void browser_SourceChanged(SourceChangedEventArgs e)
        {
            if (ActiveApp != null && string.Compare(ActiveApp.Uid, e.Uid) == 0)
            {
                SourceUrl = e.PageUrl;
            }
        }

        /// <summary>
        /// RESET only turns a finished state into NORMAL with 0%. Other statuses are adopted:
        /// PROGRESS copies the ratio, COMPLETE shows 100%, and a cancelled COMPLETE drops to NONE
        /// when the shared download list is empty or NORMAL otherwise, with the ratio at 0.
        /// </summary>
        void DownloadProgressCanged(object parameter)
        {
            var eventArgs = parameter as DownloadProgressCangedEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            // A RESET while a download is still in progress leaves both status and ratio
            // untouched.
            if (eventArgs.DownloadStatus == AppManager.DL_STATE_RESET)
            {
                if (DownloadStatus == AppManager.DL_STATE_COMPLETE)
                {
                    DownloadStatus = AppManager.DL_STATE_NORMAL;
                    DownloadCurrentRatio = 0;
                }
            }
            else
            {
                DownloadStatus = eventArgs.DownloadStatus;

                if (DownloadStatus == AppManager.DL_STATE_PROGRESS)
                {
                    DownloadCurrentRatio = eventArgs.CurrentRatio;
                }
                else if (DownloadStatus == AppManager.DL_STATE_COMPLETE)
                {
                    if (eventArgs.IsCanceled == true)
                    {
                        if (AppManager.Instance.DownloadItemList.Count == 0)
                        {
                            DownloadStatus = AppManager.DL_STATE_NONE;
                        }
                        else
                        {
                            DownloadStatus = AppManager.DL_STATE_NORMAL;
                        }
                        DownloadCurrentRatio = 0;
                    }
                    else
                    {
                        DownloadCurrentRatio = 100;
                    }
                }
            }
        }

        void SecurityStateChanged(object parameter)
        {
            var eventArgs = parameter as SecurityStateChangedEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            if (ActiveApp != null && ActiveApp.Uid == eventArgs.Uid)
            {
                RaisePropertyChanged("SiteSeurityState");
            }
        }

        /// <summary>
        /// The incoming value is a factor; the ZoomRatio getter turns it into the percentage shown.
        /// </summary>
        void ZoomChanged(object parameter)
        {
            var eventArgs = parameter as ZoomChangedEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            if (ActiveApp != null && ActiveApp.Uid == eventArgs.Uid)
            {
                ZoomRatio = eventArgs.ZoomRatio;
            }
        }

        /// <summary>
        /// Only the active tab's history affects the back and forward buttons, so others are
        /// ignored.
        /// </summary>
        public void browser_HistoryChanged(HistoryChangedEventArgs e)
        {
            if (ActiveApp != null && ActiveApp.Uid == e.Uid)
            {
                RaisePropertyChanged("GoBackEnabled");
                RaisePropertyChanged("GoForwardEnabled");
            }
        }

        /// <summary>
        /// Raised for any tab, since WindowTitle is cheap to re-read and only uses the selected
        /// header.
        /// </summary>
        public void browser_DocumentTitleChanged(DocumentTitleChangedEventArgs e)
        {
            RaisePropertyChanged("WindowTitle");
        }

        /// <summary>
        /// Tabのリロードボタンが押されたとき
        /// </summary>
        /// <param name="item"></param>
        public void ReloadTab(DragTabHeaderedItemViewModel item)
        {
            AppContainerBase app = item.Content as AppContainerBase;
            if (app != null)
            {
                logger.WriteInfoLog("Tab ContextMenu Click.[ReloadTab][{0}]", item.uid);
                app.GoRefresh();
            }
        }

        /// <summary>
        /// アクティブページをリロードする
        /// </summary>
        public void ExcecuteReload()
        {
            if (ActiveApp != null)
            {
                logger.WriteInfoLog("Tab ContextMenu Click.[ReloadActiveApp][{0}]", ActiveApp.Uid);
                ActiveApp.GoRefresh();
            }
        }

        /// <summary>
        /// Tabを閉じる
        /// </summary>
        /// <param name="item"></param>
        public void CloseTab(DragTabHeaderedItemViewModel item)
        {
            // Publishes WebpageClosed for the tab's uid rather than removing it from Items here.
            logger.WriteInfoLog("Tab ContextMenu Click.[CloseTab][{0}]", item.uid);

            WebpageClosedEventArgs args = new WebpageClosedEventArgs(item.uid);
            AppManager.Instance.Messaging.WebpageClosed.Publish(args);
        }

        /// <summary>
        /// タブを開いているものと同じページを別のタブまたは新規ウィンドウで開く
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isNewWindow"></param>
        public void OpenInNew(DragTabHeaderedItemViewModel item, bool isNewWindow)
        {
            if (item != null)
            {
                AppContainerBase app = item.Content as AppContainerBase;
                if (app != null)
                {
                    logger.WriteInfoLog("Tab ContextMenu Click.[OpenInNew][{0}][{1}]", isNewWindow.ToString(), item.uid);

                    OpenNewTabEventArgs arg = new OpenNewTabEventArgs(AppType.APP_BROWSER);
                    arg.IsActive = true;
                    arg.IsCreatedByNewWindowEvent = true;
                    arg.IsOpenNewWindow = isNewWindow;
                    arg.Uid = app.Uid;
                    arg.Url = app.GetLocationUrl();
                    AppManager.Instance.Messaging.OpenNewTab.Publish(arg);
                }
            }
        }

        /// <summary>
        /// ページを既定のブラウザで開く
        /// </summary>
        public void OpenInDefaultBrowser()
        {
            // Hands the active tab's address to AppManager.RunAssociateApp.
            if (ActiveApp != null)
            {
                AppManager.Instance.RunAssociateApp(ActiveApp.GetLocationUrl());
            }
        }

        /// <summary>
        /// Steps the selection one tab along the on-screen order and wraps around: with three tabs,
        /// index 2 forward becomes 0 and index 0 backward becomes 2. Nothing happens with one tab,
        /// no tab control or when the selected tab is not found.
        /// </summary>
        public void MoveCurrentTab(bool isForward)
        {
            if (Items.Count <= 1)
                return;

            var tabablzControl = AppManager.Instance.GetTabablzControl(this.Uid);
            if (tabablzControl == null)
                return;

            int index = -1;
            var list = tabablzControl.GetOrderedHeaders().ToList();
            for (int i = 0; i < list.Count; i++)
            {
                var iItem = list[i].DataContext as DragTabHeaderedItemViewModel;
                if (iItem.uid == SelectedItem.uid)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
                return;

            if (isForward)
            {
                if (index == list.Count - 1)
                {
                    index = 0;
                }
                else
                {
                    index++;
                }
            }
            else
            {
                if (index == 0)
                {
                    index = list.Count - 1;
                }
                else
                {
                    index--;
                }
            }

            var next = list[index].DataContext as DragTabHeaderedItemViewModel;
            SelectedItem = next;
        }

        private string _sourceUrl;
        /// <summary>
        /// Entries whose header contains the download folder path are shortened to the file name,
        /// e.g. a header ending in "\dl\a.pdf" becomes "a.pdf".
        /// </summary>
        private void CheckLocalDirHistory(ObservableCollection<TravelLogDataViewModel> list)
        {
            foreach (var v in list)
            {
                if (v.Header.Contains(GrobalInfo.DownloadDir))
                {
                    v.Header = Path.GetFileName(v.Header);
                }
            }
        }

        /// <summary>
        /// Loads icons for the chosen list and raises its property, which is what makes bindings
        /// pick up the collection swapped in by the right-click handlers.
        /// </summary>
        public void SetTravelListIcon(bool isBack)
        {
            if (isBack)
            {
                SetDataIcon(_backLogList);
                RaisePropertyChanged("BackLogList");
            }
            else
            {
                SetDataIcon(_forwordLogList);
                RaisePropertyChanged("ForwordLogList");
            }
        }

        /// <summary>
        /// Uses a cached favicon file when SysUtil finds one for the entry's site, else the default
        /// icon. If the file cannot be read or decoded it is deleted and the default is used, so a
        /// bad cache file is not tried again.
        /// </summary>
        private void SetDataIcon(ObservableCollection<TravelLogDataViewModel> list)
        {
            foreach (var v in list)
            {
                string outFilePath = "";
                if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, v.SiteUrl, out outFilePath, true))
                {
                    try
                    {
                        // The whole file is copied into memory and decoded with OnLoad, so the
                        // file handle is not needed after this block.
                        using (FileStream fsread = new FileStream(outFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            byte[] buffer = new byte[fsread.Length];
                            fsread.Read(buffer, 0, buffer.Length);
                            fsread.Close();

                            MemoryStream stream = new MemoryStream(buffer);
                            BitmapImage img = new BitmapImage();
                            img.BeginInit();
                            //アクセス中のファイルを解放できるようにする
                            img.CacheOption = BitmapCacheOption.OnLoad;
                            img.CreateOptions = BitmapCreateOptions.None;
                            img.StreamSource = stream;
                            img.EndInit();
                            // Frozen so the image can be bound from other threads like the shared
                            // icons.
                            img.Freeze();
                            v.HeaderIcon = img;
                        }
                    }
                    catch
                    {
                        File.Delete(outFilePath);
                        v.HeaderIcon = DefaultWebIcon;
                    }
                }
                else
                {
                    v.HeaderIcon = DefaultWebIcon;
                }
            }
        }

        /// <summary>
        /// 入力中のアドレスを現在のアドレスにリセットする
        /// </summary>
        public void ResetSourseUrl()
        {
            // With no active tab the typed text stays, but the security icon is still
            // re-evaluated.
            if (ActiveApp != null)
            {
                SourceUrl = ActiveApp.GetLocationUrl();
            }
            RaisePropertyChanged("SiteSeurityState");
        }

        /// <summary>
        /// Shows the typed text in the address bar and lets SiteSeurityState judge it for the
        /// duration of one notification; the flag is cleared right after, so later reads use the
        /// page state again.
        /// </summary>
        public void CheckInputUrl(string txt)
        {
            IsCheckInputUrl = true;
            SourceUrl = txt;
            RaisePropertyChanged("SiteSeurityState");
            IsCheckInputUrl = false;
        }

        /// <summary>
        /// Must run before the first ClosingPrepared or QuitPrepared call; it queues only browser
        /// tabs, since only they need the close-page step.
        /// </summary>
        public void SetClosingWindowQueue()
        {
            lock (ClosingWindowQueueLock)
            {
                ClosingWindowQueue.Clear();

                foreach (var item in Items)
                {
                    if (item.Content != null
                        && (item.Content is AppContainerBase)
                        && ((AppContainerBase)item.Content).AppTye == AppType.APP_BROWSER)
                    {
                        ClosingWindowQueue.Enqueue(item);
                    }
                }
            }
        }

        /// <summary>
        /// Each call shuts down one queued tab by navigating it to BROWSER_CLOSE_ALL_URL; a call
        /// with the queue empty closes the window. With two browser tabs, the first two calls
        /// navigate them and the third closes the window.
        /// </summary>
        public void ClosingPrepared()
        {
            if (ClosingWindowQueue.Count == 0)
            {
                AppManager.Instance.CloseBrowserWindow(this.Uid);
            }
            else
            {
                lock (ClosingWindowQueueLock)
                {
                    var item = ClosingWindowQueue.Dequeue();
                    AppContainerBase appContainer = item.Content as AppContainerBase;
                    //Webページのタブの場合だけナビゲートを行ってBrowserViewからのイベントを発生させるようにする
                    if (appContainer != null && appContainer.AppTye == AppType.APP_BROWSER)
                    {
                        appContainer.NavigateUrlDirect(BrowserControl.BROWSER_CLOSE_ALL_URL);
                    }
                }
            }
        }

        /// <summary>
        /// Same draining as ClosingPrepared but with the quit URL; it returns true only when called
        /// with the queue already empty, leaving the final step to the caller.
        /// </summary>
        public bool QuitPrepared()
        {
            bool isFinishClosing = false;
            if (ClosingWindowQueue.Count == 0)
            {
                isFinishClosing = true;
            }
            else
            {
                lock (ClosingWindowQueueLock)
                {
                    var item = ClosingWindowQueue.Dequeue();
                    AppContainerBase appContainer = item.Content as AppContainerBase;
                    //Webページのタブの場合だけナビゲートを行ってBrowserViewからのイベントを発生させるようにする
                    if (appContainer != null && appContainer.AppTye == AppType.APP_BROWSER)
                    {
                        appContainer.NavigateUrlDirect(BrowserControl.BROWSER_QUIT_APP_URL);
                    }
                }
            }
            return isFinishClosing;
        }
    }
}
