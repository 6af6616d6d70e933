/*
 * Code-behind for a borderless WPF browser window whose page tabs live in a Dragablz tab control.
 * Handlers raised by the markup either change the view directly or pass the work on. Direct
 * changes cover tab widths, popups, menus, the two-box address bar and the status tooltip.
 * Passed-on work goes to the BrowserWindowViewModel in DataContext, or is published through
 * AppManager.Instance.Messaging tagged with this window's Uid. The window registers and
 * unregisters itself with AppManager on load and close. The Closing handler asks AppManager to
 * quit or starts a queued close of the tabs instead of closing at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using VALDADEX.Event;
using System.Windows.Documents;
using Prism.Events;
using System.Windows.Media;
using System.Diagnostics;
using VALDADEX.Behviour;
using Path = System.IO.Path;
using System.Web;
using System.Threading.Tasks;
using Dragablz;

namespace VALDADEX
{
    /// <summary>
    /// BrowserWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// Widest a tab may get when the tab strip is laid out. A removal also waits a second
        /// before relayout if the first tab is already narrower than this.
        /// </summary>
        private const int MAX_TAB_WIDTH = 200;

        /********************************************************
         * タブのクローズボタンを押した場合、親ノードにマウスが移動してきてしまい
         * アクテベートすると、フォーカスが移動してしまって悪さをするので
         * フラグを持たせて対応
         * *****************************************************/
        public bool IsTabBtnClose;
        /// <summary>
        /// While false, closing a window that still holds tabs is cancelled and a queued close of
        /// the tabs starts instead; when true, Closing lets the close go ahead.
        /// </summary>
        public bool IsFinal;
        public InputMethodState BackupImeState { get; set; }

        /// <summary>
        /// Thumb that received a middle-button press. It is cleared if the pointer drags past the
        /// system drag threshold or on every button release, so a tab closes only on a clean middle
        /// click.
        /// </summary>
        object MiddleMouseDownSender = null;
        /// <summary>
        /// Window-relative position of the latest middle-button press on a tab thumb, used by
        /// PART_Thumb_MouseMove to measure drag distance.
        /// </summary>
        Point startPoint;

        /********************************************************
         * ウィンドウハンドルを取得
         * *****************************************************/
        private IntPtr _WindowHandle = IntPtr.Zero;

        /********************************************************
         * Tabのスライドの暴れ対応
         * *****************************************************/
        private bool Resising = false;
        /// <summary>
        /// Set when a second delayed resize starts while one is already waiting. The earlier wait
        /// then returns without resizing, so only the latest delayed request lays out the tabs.
        /// </summary>
        private bool CancelResize = false;

        /// <summary>
        /// Lazily reads the native handle from the window's HwndSource and caches it once it is
        /// non-zero; before the window has a presentation source it returns IntPtr.Zero, which
        /// IsActiveWindow treats as not active.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                if (_WindowHandle == IntPtr.Zero)
                {
                    var source = (HwndSource?)PresentationSource.FromVisual(this);
                    if (source != null)
                    {
                        _WindowHandle = source.Handle;
                    }
                }
                return _WindowHandle;
            }
            set { _WindowHandle = value; }
        }

       /// <summary>
       /// True from a right-button release on the edit box until its context menu opens, so the
       /// focus loss caused by the menu does not swap the address bar back to its display box.
       /// </summary>
       private bool IsOpenAddressContextMenu = false;

        /// <summary>
        /// Each window gets a fresh GUID as its Uid; the download and file events published below
        /// carry it so handlers can tell which window raised them.
        /// </summary>
        public BrowserWindow()
        {
            // Use TryCatch to force Initialization && handle XamlGenerator no_info
            try
            {
                // Any exception from building the markup is swallowed, so construction continues
                // even when part of the XAML fails to load.
                InitializeComponent();
            }
            catch { }

            Uid = Guid.NewGuid().ToString();

            // タブが挿入された時の挙動を変更するためイベント登録
            var view = CollectionViewSource.GetDefaultView(InitialTabablzControl.Items);
            // Every add, remove or reset of tab items reaches View_CollectionChanged, which relays
            // out the tab widths; Window_Closed removes this handler again.
            if (view != null)
                view.CollectionChanged += View_CollectionChanged;
        }

        // タブが挿入された時の挙動を変更するためイベント登録
        void View_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Delay in milliseconds before the relayout; it stays 0 except for a removal while
            // tabs are already shrunk.
            int delay = 0;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var draggableTabItems = InitialTabablzControl.Descendants<DragablzItem>().ToList();
                if (draggableTabItems != null && draggableTabItems.Count > 0)
                {
                    var tabItem = draggableTabItems[0];
                    if (tabItem.Width < MAX_TAB_WIDTH)
                    {
                        // Example: with tabs at 150 px each, closing one waits 1000 ms before the
                        // others widen, and another removal within that second replaces this wait
                        // (see ResizeTabWidth).
                        delay = 1000;
                    }
                }
            }
            ResizeTabWidth(delay);
        }

 
        #region << ウィンドウ操作 >>
        // ウィンドウの最小化
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        // 一つ前の状態に戻す
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        // ウィンドウの最大化
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        // ウィンドウを閉じる
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        /// <summary>
        /// First step of a middle-click close: remember which tab thumb the middle button went down
        /// on.
        /// </summary>
        private void PART_Thumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.MiddleButton == MouseButtonState.Pressed)
            {
                MiddleMouseDownSender = sender;
            }
        }

        /// <summary>
        /// Publishes WebpageClosed, marked as a shortcut, only when the middle button is released
        /// on the same thumb it was pressed on, the window has its view model and the thumb belongs
        /// to a tab view model.
        /// </summary>
        private void PART_Thumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Middle
                    && e.MiddleButton == MouseButtonState.Released
                    && sender == MiddleMouseDownSender
                    && DataContext is BrowserWindowViewModel)
                {
                    if (((Thumb)sender).DataContext is DragTabHeaderedItemViewModel tabItem)
                    {
                        WebpageClosedEventArgs eventArgs = new WebpageClosedEventArgs(tabItem.uid);
                        eventArgs.IsShortCut = true;
                        AppManager.Instance.Messaging.WebpageClosed.Publish(eventArgs);
                    }
                }
            }
            finally
            {
                // Cleared whatever happened, so an old press can never match a later release.
                MiddleMouseDownSender = null;
            }
        }

        /// <summary>
        /// The preview event fires before MouseDown, so the start point is stored before any
        /// MouseMove for this press is handled.
        /// </summary>
        private void PART_Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                startPoint = e.GetPosition(null);
            }
        }

        private void PART_Thumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                var currentPoint = e.GetPosition(null);
                var diff = (startPoint - currentPoint);

                // Movement beyond the system drag distance on either axis counts as a drag, and
                // cancels the pending middle-click close.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    MiddleMouseDownSender = null;
                }
            }
        }

        /// <summary>
        /// IsTabBtnClose is set by TabCloseButton_Click and cleared here once the pointer leaves
        /// the tab control.
        /// </summary>
        private void InitialTabablzControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsTabBtnClose)  // ここにマウスが流れてくると、このWindowがアクティブになるので、マウスを動かすとアクティブになるエラーになるため、フラグで対応
                IsTabBtnClose = false;
        }

        /// <summary>
        /// Delay 0 relays out at once. A positive delay marks a resize as pending and waits.
        /// Example: call A waits; call B arrives, sets CancelResize and waits; A wakes, sees the
        /// flag, clears it and returns; B wakes and does the layout. While pending,
        /// Label_MouseDoubleClick ignores maximize/restore double-clicks.
        /// </summary>
        public async void ResizeTabWidth(int delay = 0)
        {
            if (delay > 0) {
                if(this.Resising == true)
                {
                    this.CancelResize = true;
                }
                this.Resising = true;
                await Task.Delay(delay);
                if(CancelResize)
                {
                    CancelResize = false;
                    return;
                }

                ResizeTabWidthCore();
                // Only the delayed path clears Resising, and only after its own layout has run.
                this.Resising = false;
            }
            else
            {
                ResizeTabWidthCore();
            }

        }

        /// <summary>
        /// Gives every tab the same width. It is the tab control width minus 216 px, shared by the
        /// tab count and clamped to 36–200. It also sets the close-button and minimized flags on
        /// each tab's view model and moves the add-tab button past the last tab.
        /// </summary>
        private void ResizeTabWidthCore()
        {
            var draggableTabItems = InitialTabablzControl.Descendants<DragablzItem>().ToList();
            if (draggableTabItems != null && draggableTabItems.Count > 0)
            {
                bool VisibleCloseButton = true;
                bool Minimize = false;
                draggableTabItems.Reverse();

                // Does nothing when no DragablzItem containers exist yet.
                int tabCount = draggableTabItems.Count;

                // 閉じるボタン幅、タブブレイク、最小化ボタン、次タブボタンの幅を除く
                var maxWidth = InitialTabablzControl.ActualWidth - 216d;
                // 初期状態テキスト200px
                var useWidth = maxWidth / tabCount;

                if (useWidth > MAX_TAB_WIDTH) useWidth = MAX_TAB_WIDTH;
                // Example: a 1216 px wide control leaves 1000 px; 4 tabs get 250, clamped to 200;
                // 20 tabs get 50; 30 tabs get 33.3, raised to 36.
                if (useWidth < 36) useWidth = 36;

                //クローズボタンを隠す
                if (useWidth < 100)
                {
                    // From 46 up to under 100 px the close button is hidden; with 20 tabs at 50 px
                    // no tab shows it.
                    VisibleCloseButton = false;
                }
                //最小化する
                if (useWidth < 46)
                {
                    // Below 46 px (only 36 is possible after the clamp) tabs switch to the
                    // minimized look, with the close-button flag set back to true.
                    VisibleCloseButton = true;
                    Minimize = true;
                }

                foreach (DragablzItem tabItem in draggableTabItems)
                {
                    var item = tabItem as FrameworkElement;

                    var vm = item.DataContext as DragTabHeaderedItemViewModel;
                    if (vm != null)
                    {
                        vm.IsCloseVisible = VisibleCloseButton;
                        vm.IsMinimize = Minimize;
                    }


                    item.Width = useWidth;

                }
                // Total strip width, capped at the space available: 30 tabs × 36 = 1080 becomes
                // 1000, since the clamp to 36 can overflow the space.
                double total2 = (useWidth) * tabCount;

                if (total2 > maxWidth)
                {
                    total2 = maxWidth;
                }


                // Left margin is 40 + strip width + 8, so 4 tabs of 200 px put the add button at
                // 848 and the capped 30-tab case at 1048.
                btnTabAdd.Margin = new Thickness(40d + total2 + 8d, 8d, 0, 0);



            }
        }
        /// <summary>
        /// Left-dragging the title grid moves the borderless window.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing the window relays out tabs immediately, with no delay or cancellation.
            ResizeTabWidth(0);   // タブ幅を調整
        }
        /// <summary>
        /// Double-clicking the title toggles between Normal and Maximized, but is ignored while a
        /// delayed tab resize is pending; any other state is left unchanged.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(this.Resising == true)
            {
                return;
            }
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this window with AppManager, whose window count mainWindow_Closing uses to
            // decide whether closing means quitting.
            AppManager.Instance.AddWindow(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unsubscribes from the tab collection before the view model is disposed and the
            // window is removed from AppManager.
            var view = CollectionViewSource.GetDefaultView(InitialTabablzControl.Items);
            if (view != null)
                view.CollectionChanged -= View_CollectionChanged;

            (DataContext as BrowserWindowViewModel).Dispose(); // BrowserWindowViewModelインスタンスの破棄

            AppManager.Instance.RemoveWindow(this);
        }

        // 最後のウィンドウの場合はアプリケーションを終了する
        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            // With this as the only registered window and no app-wide shutdown under way, the
            // close is cancelled and AppManager quits the whole application instead.
            if (AppManager.Instance.GetWindowCount() == 1)
            {
                if (!AppManager.Instance.IsAppClosing)
                {
                    e.Cancel = true;

                    AppManager.Instance.QuitApplication(CsCore.BrowserProcessExitCode.Quit);

                }
            }
            else
            {


                // With other windows open, a window that still holds tabs cancels its close. It
                // builds the view model's closing queue and, under the shared queue lock, takes
                // the first entry. If that is a browser, it navigates to the browser's close-all
                // URL. The window actually closes on a later Closing, once IsFinal is set or the
                // app is shutting down.
                if (!IsFinal && !AppManager.Instance.IsAppClosing)
                {   // 代表のBrowserを作成して順番に終了処理を発行する
                    var bvm = DataContext as BrowserWindowViewModel;
                    if (bvm != null && bvm.Items.Count > 0)
                    {
                        e.Cancel = true;

                        bvm.SetClosingWindowQueue();

                        lock (BrowserWindowViewModel.ClosingWindowQueueLock)
                        {
                            var browserVM = bvm.ClosingWindowQueue.Dequeue().Content as AppContainerBase;
                            if (browserVM != null)
                            {
                                if (browserVM.AppTye == AppType.APP_BROWSER)
                                {
                                    browserVM.NavigateUrlDirect(BrowserControl.BROWSER_CLOSE_ALL_URL);
                                }
                            }
                        }
                    }
                }
            }
        }
        #region 最大化時のマージン調整
        /// <summary>
        /// When maximized, an 8 px margin is put around the main grid; any other state removes it.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                mainGrid.Margin = new Thickness(8);
            }
            else
            {
                mainGrid.Margin = new Thickness(0);
            }
        }
        #endregion

        /******************** ダウンロードウインドウ ********************/
        // ダウンロードボタンクリック
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // If the last download finished, the completed icon is reset for this window before
            // the list is toggled.
            if (AppManager.Instance.DownloadStatus == AppManager.DL_STATE_COMPLETE)
            {
                // ダウンロード完了アイコンを戻す
                ResetDownloadIconEventArgs eventArgs = new ResetDownloadIconEventArgs();
                eventArgs.Uid = this.Uid;
                AppManager.Instance.Messaging.ResetDownloadIcon.Publish(eventArgs);
            }
            // Toggles the download popup; on opening, deleted files are removed from the list and
            // focus goes to the list and then its first item, if it has a container.
            pupDownloadList.IsOpen = !pupDownloadList.IsOpen;
            if (pupDownloadList.IsOpen)
            {
                // ファイルの削除
                AppManager.Instance.RemoveDeletedFile();

                lbxDownloadList.Focus();
                ListBoxItem? listBoxItem = lbxDownloadList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (listBoxItem != null)
                {
                    listBoxItem.Focus();
                }
            }
        }

        // SubMenuOpenイベント
        private void miDownload_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // IME state is saved on submenu open and turned off while it is open;
            // miDownload_SubmenuClosed restores the saved state.
            BackupImeState = InputMethod.Current.ImeState;
            InputMethod.Current.ImeState = InputMethodState.Off;
        }

        // SubMenuCloseイベント
        private void miDownload_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            InputMethod.Current.ImeState = BackupImeState;
        }

        // ダウンロードフォルダを開く
        private void btnOpenFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            // Asks the file-browse handler to open the download folder for this window, then
            // closes the popup.
            OpenFileBrowseListEventArgs eventArgs = new OpenFileBrowseListEventArgs();
            eventArgs.Uid = this.Uid;
            AppManager.Instance.Messaging.OpenFileBrowseList.Publish(eventArgs);
            pupDownloadList.IsOpen = false;
        }

        // 設定メニュークリック
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle pattern for all three menu buttons: opening focuses the menu and its
            // first item if present, closing releases the mouse capture held by the parent Menu.
            miMenu.IsSubmenuOpen = !miMenu.IsSubmenuOpen;
            if (miMenu.IsSubmenuOpen)
            {
                miMenu.Focus();
                MenuItem? menuItem = miMenu.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (menuItem != null)
                {
                    menuItem.Focus();
                }
            }
            else
            {
                mMenu.ReleaseMouseCapture();
            }
        }

        // アカウントメニュークリック
        private void btnAccount_Click(object sender, RoutedEventArgs e)
        {
            miAccount.IsSubmenuOpen = !miAccount.IsSubmenuOpen;
            if (miAccount.IsSubmenuOpen)
            {
                miAccount.Focus();
                MenuItem? menuItem = miAccount.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (menuItem != null)
                {
                    menuItem.Focus();
                }
            }
            else
            {
                mAccount.ReleaseMouseCapture();
            }
        }

        // その他機能メニュークリック
        private void btnOther_Click(object sender, RoutedEventArgs e)
        {
            miOther.IsSubmenuOpen = !miOther.IsSubmenuOpen;
            if (miOther.IsSubmenuOpen)
            {
                miOther.Focus();
                MenuItem? menuItem = miOther.ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (menuItem != null)
                {
                    menuItem.Focus();
                }
            }
            else
            {
                mOther.ReleaseMouseCapture();
            }
        }

        // 証明書Popupに長いドメインを表示時、PopupがはみでるのでWidthを補正
        public void AdjustCertPopWidth(string domain)
        {
            // Exits unless the popup holds a Border wrapping a Grid.
            if (popCertInfo.Child is not Border border) return;
            if (border.Child is not Grid grid) return;
            // Measures the domain as it will be drawn: bold Meiryo UI at 12, scaled by the
            // window's DPI.
            FormattedText ft = new FormattedText(
                domain, 
                System.Globalization.CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, 
                new Typeface(
                    new FontFamily("Meiryo UI"),
                    FontStyles.Normal,
                    FontWeights.Bold,
                    FontStretches.Normal),
                12,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // A text width over 212 gets 44 px of margin added, so 300 becomes a MaxWidth of 344;
            // shorter text resets it to 256, which equals 212 + 44, so the width never jumps at
            // the threshold.
            if (ft != null && ft.Width > 212 )
            {
                // 上下左右のマージンを考慮
                grid.MaxWidth = ft.Width + 32 + 12;
            }
            else
            {
                // ドメインが短い時、MaxWidthは元に戻す
                grid.MaxWidth = 256;
            }
        }

        /// <summary>
        /// Events the markup hands on to the view model.
        /// </summary>
        private void mainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as BrowserWindowViewModel)?.PreviewKeyDown(sender, e);
        }

        /// <summary>
        /// The handlers from here to TravelLog_SelectionChanged only pass the event on to the view
        /// model and do nothing when DataContext is not a BrowserWindowViewModel.
        /// </summary>
        private void mainWindow_LocationChanged(object sender, EventArgs e)
        {
            (DataContext as BrowserWindowViewModel)?.WindowLocationChanged(sender, e);
        }

        // 戻る・進むボタンの右クリックで履歴を表示する
        private void btnBack_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as BrowserWindowViewModel)?.BackButtonRightDownCommand.Execute();
        }

        /// <summary>
        /// Right-button down on Back runs one command and right-button up runs another, which shows
        /// the history list.
        /// </summary>
        private void btnBack_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as BrowserWindowViewModel)?.BackRightClickCommand.Execute();
        }

        /// <summary>
        /// Forward button counterpart of the Back right-click pair.
        /// </summary>
        private void btnForword_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as BrowserWindowViewModel)?.ForwordButtonRightDownCommand.Execute();
        }

        /// <summary>
        /// Release half of the Forward right-click pair.
        /// </summary>
        private void btnForword_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as BrowserWindowViewModel)?.ForwodRightClickCommand.Execute();
        }

        /// <summary>
        /// Picking an entry in the history list navigates to that entry's SiteUrl.
        /// </summary>
        private void TravelLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox)?.SelectedItem is TravelLogDataViewModel item)
            {
                (DataContext as BrowserWindowViewModel)?.GoTravelLogCommand.Execute(item.SiteUrl);
            }
        }

        /// <summary>
        /// Sets IsTabBtnClose before closing the tab; the flag stays set until the pointer leaves
        /// the tab control.
        /// </summary>
        private void TabCloseButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is DragTabHeaderedItemViewModel vm && DataContext is BrowserWindowViewModel bvm)
            {
                IsTabBtnClose = true;
                bvm.CloseTab(vm);
            }
        }

        /// <summary>
        /// One handler serves the whole tab context menu: the clicked item's Name picks the action,
        /// applied to the tab whose view model is the item's DataContext.
        /// </summary>
        private void miTabContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement) return;
            var bvm = DataContext as BrowserWindowViewModel;
            var vm = (sender as FrameworkElement)!.DataContext as DragTabHeaderedItemViewModel;
            if (bvm == null || vm == null) return;

            // OpenInNew with false opens in a new tab, with true in a new window.
            if ((sender as FrameworkElement)!.Name == "miAddInNewTab")
            {
                bvm.OpenInNew(vm, false);
            }
            else if ((sender as FrameworkElement)!.Name == "miAddInNewWindow")
            {
                bvm.OpenInNew(vm, true);
            }
            else if ((sender as FrameworkElement)!.Name == "miReload")
            {
                bvm.ReloadTab(vm);
            }
            else if ((sender as FrameworkElement)!.Name == "miCloseTab")
            {
                bvm.CloseTab(vm);
            }
            else if ((sender as FrameworkElement)!.Name == "miOpenInDefBrowser")
            {
                // Unlike the other actions, this one is called without the tab's view model.
                bvm.OpenInDefaultBrowser();
            }
        }

        /// <summary>
        /// Shows or hides the status tooltip for hovered links. Its vertical offset flips when the
        /// cursor is near the window bottom. It is hidden when the window is Topmost or not the
        /// foreground window, when the text is empty, and for page-complete messages or
        /// about:blank. It is also hidden for javascript:void(0) over an absolute URL with a local
        /// path.
        /// </summary>
        public void BrowserStatusTextChanged( string statusText, string? url)
        {
            // アウトポップアップを出すためにディスプレイのサイズと拡大比を取得する
            // マルチディスプレイだとヤバイかも
            double scaleX = 1;
            double scaleY = 1;

            // Default offset puts the tooltip above its anchor.
            ttStatusText.VerticalOffset = -18;  // 矢印の大きさを引きます

            var source = PresentationSource.FromVisual(this);
            if (source is not null && source.CompositionTarget is not null)
            {
                var ct = source.CompositionTarget;
                // M11 and M22 are the DPI scale factors; at 150% they are 1.5.
                scaleX = ct.TransformToDevice.M11;
                scaleY = ct.TransformToDevice.M22;

                // WinForms cursor position is in device pixels, so dividing by the scale gives WPF
                // units: a cursor at (900, 1200) at 150% maps to (600, 800).
                var mp = System.Windows.Forms.Cursor.Position;
                var p = new Point(mp.X / scaleX, mp.Y / scaleY);

                // IE8は左下にポップアップ表示していたが、できていないため、上方向に移動表示するように対応
                if (Top + ActualHeight - p.Y < 32)
                {
                    // If the cursor is less than 32 units above the window's bottom edge, the
                    // tooltip is moved down instead.
                    ttStatusText.VerticalOffset = 15;  // 矢印の大きさを引きます
                }
            }

            if (!Topmost && !string.IsNullOrEmpty(statusText) && IsActiveWindow())
            {
                // URLがダウンロードURLの場合はステータスバー表示しない
                if (!String.IsNullOrEmpty(url))
                {
                    Uri? uri1 = null;
                    // A URL that does not parse or is relative skips the javascript:void(0) check
                    // and goes on to the status-text filter.
                    if(Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri1) && uri1.IsAbsoluteUri)
                    {
                        if (statusText == "javascript:void(0)")
                        {
                            try
                            {
                                var uri = new Uri(url!);

                                // Any exception from parsing or path resolution is swallowed and
                                // the status text is shown normally.
                                if(!string.IsNullOrEmpty( Path.GetFullPath(uri.LocalPath )))
                                {
                                    ttStatusText.IsOpen = false;
                                    tbStatusText.Text = "";
                                    return;
                                }
                            }
                            catch { } // ここでんぷらしてもまた後で落ちて分からないので無視
                        }
                    }
                }

                // ページが表示されました
                // 完了
                // Done
                // about:blank
                if (statusText != "完了"
                    && statusText != "ページが表示されました"
                    && statusText != "Done"
                    && !statusText.Contains("about:blank"))
                {
                    // Tooltip text is limited to 90% of the tab control width, for example 900 of
                    // 1000.
                    double position = InitialTabablzControl.ActualWidth - (InitialTabablzControl.ActualWidth / 10);

                    if(position < 0)
                    {
                        position = InitialTabablzControl.ActualWidth;
                    }

                    ttStatusText.MaxWidth = position;
                    tbStatusText.Text = statusText;

                    ttStatusText.IsOpen = true;
                }
                else
                {
                    ttStatusText.IsOpen = false;
                }
            }
            else
            {
                ttStatusText.IsOpen = false;
            }
        }

        /// <summary>
        /// The window counts as active only when the Win32 foreground window is exactly its own
        /// cached handle; a zero handle on either side gives false.
        /// </summary>
        public bool IsActiveWindow()
        {
            IntPtr activeWindow = Win32.GetForegroundWindow();
            if (activeWindow == IntPtr.Zero || this.WindowHandle == IntPtr.Zero)
            {
                return false;
            }
            return activeWindow == this.WindowHandle;
        }

        /// <summary>
        /// Focusing the display box raises txtSourceViewUrl_GotKeyboardFocus, which swaps it for
        /// the editable box.
        /// </summary>
        public void FocusAddressBar()
        {
            this.Focus();
            txtSourceViewUrl.Focus();
            System.Windows.Input.Keyboard.Focus(txtSourceViewUrl);
        }

        /// <summary>
        /// The address bar uses two boxes: txtSourceViewUrl for display and txtSourceUrl for
        /// editing. Focus on the display box resets the source URL in the view model, hides the
        /// display box and moves keyboard focus to the edit box.
        /// </summary>
        private void txtSourceViewUrl_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            Trace.WriteLine("txtSourceViewUrl_GotKeyboardFocus");
            TextBox? textBox = sender as TextBox;
            if (textBox != null)
            {
                var vm = DataContext as BrowserWindowViewModel;
                if(vm != null)
                {
                    vm.ResetSourseUrl();
                }

                textBox.Visibility = System.Windows.Visibility.Hidden;
                txtSourceUrl.Visibility = System.Windows.Visibility.Visible;
                txtSourceUrl.Focus();
                System.Windows.Input.Keyboard.Focus(txtSourceUrl);
            }
        }

        /// <summary>
        /// Reverse swap: leaving the edit box shows the display box again and resets the source
        /// URL. It is skipped while its context menu is being opened.
        /// </summary>
        private void txtSourceUrl_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsOpenAddressContextMenu) return;
            TextBox? textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.Visibility = System.Windows.Visibility.Hidden;
                txtSourceViewUrl.Visibility = System.Windows.Visibility.Visible;
            }

            var vm = DataContext as BrowserWindowViewModel;
            if (vm != null)
            {
                vm.ResetSourseUrl();
            }
        }

        // 右クリックコンテキストメニュー表示
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Copy and Cut, in both the menu and its toolbar buttons, are enabled only with a
            // selection; Paste only when the clipboard holds text.
            if (txtSourceUrl.SelectedText == "")
            {
                miCopy.IsEnabled = miCut.IsEnabled = false;
                tbCopy.IsEnabled = tbCut.IsEnabled = false;
            }
            else
            {
                miCopy.IsEnabled = miCut.IsEnabled = true;
                tbCopy.IsEnabled = tbCut.IsEnabled = true;
            }

            if (Clipboard.ContainsText())
            {
                miPaste.IsEnabled = true;
                tbPaste.IsEnabled = true;
            }
            else
            {
                miPaste.IsEnabled = false;
                tbPaste.IsEnabled = false;
            }
            // The menu is open now, so later focus losses swap the address bar back as usual.
            IsOpenAddressContextMenu = false;
        }

        private void txtSourceUrl_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsOpenAddressContextMenu = true;
            // Marks the edit box with TextBoxAttachment.IGNORE_SELECT for the right-click that
            // opens the menu.
            txtSourceUrl.Tag = TextBoxAttachment.IGNORE_SELECT;
        }

        private void templateRoot_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Each failed lookup sets Handled, which suppresses the menu for that tab header.
            var tgt = sender as Grid;
            if (tgt == null)
            {
                e.Handled = true;
                return;
            }

            var contextMenu = tgt.ContextMenu;
            if (contextMenu == null)
            {
                e.Handled = true;
                return;
            }

            // The tab's view model is reached through the first ContentPresenter in the header
            // grid.
            var elm = SysUtil.GetVisualChild<ContentPresenter>(tgt);
            if (elm == null)
            {
                e.Handled = true;
                return;
            }

            var tgtvm = elm.Content as DragTabHeaderedItemViewModel;
            if (tgtvm == null)
            {
                e.Handled = true;
                return;
            }

            var apvm = tgtvm.Content as AppContainerBase;
            // Browser tabs show menu entries 0, 1 and 3–6; other tabs keep only entry 6, and entry
            // 2 is never changed here.
            if (apvm != null && apvm.AppTye == AppType.APP_BROWSER)
            {
                ((MenuItem)contextMenu.Items[0]).Visibility = Visibility.Visible;
                ((MenuItem)contextMenu.Items[1]).Visibility = Visibility.Visible;
                ((MenuItem)contextMenu.Items[3]).Visibility = Visibility.Visible;
                ((MenuItem)contextMenu.Items[4]).Visibility = Visibility.Visible;
                ((MenuItem)contextMenu.Items[5]).Visibility = Visibility.Visible;
                ((MenuItem)contextMenu.Items[6]).Visibility = Visibility.Visible;
            }
            else
            {
                ((MenuItem)contextMenu.Items[0]).Visibility = Visibility.Collapsed;
                ((MenuItem)contextMenu.Items[1]).Visibility = Visibility.Collapsed;
                ((MenuItem)contextMenu.Items[3]).Visibility = Visibility.Collapsed;
                ((MenuItem)contextMenu.Items[4]).Visibility = Visibility.Collapsed;
                ((MenuItem)contextMenu.Items[5]).Visibility = Visibility.Collapsed;
                ((MenuItem)contextMenu.Items[6]).Visibility = Visibility.Visible;
            }
        }

        private void txtSourceUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only text changes made while the edit box has keyboard focus are passed to
            // CheckInputUrl.
            if (txtSourceUrl.IsKeyboardFocused)
            {
                var bvm = DataContext as BrowserWindowViewModel;
                if(bvm != null)
                {
                    bvm.CheckInputUrl(txtSourceUrl.Text);
                }
            }
        }

        /// <summary>
        /// Only completed downloads open; the popup closes and OpenLocalFile is published with the
        /// file's name, path and this window's Uid.
        /// </summary>
        private void miDownload_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as MenuItem)!.DataContext as DownloadItemViewModel;
            if (item != null && item.IsCompleted)
            {
                pupDownloadList.IsOpen = false;
                OpenLocalFileEventArgs eventArgs = new OpenLocalFileEventArgs();
                eventArgs.FileName = item.FileName;
                eventArgs.Path = item.FilePath;

                eventArgs.Uid = this.Uid;
                AppManager.Instance.Messaging.OpenLocalFile.Publish(eventArgs);
            }
        }

        /// <summary>
        /// Grid that received the last left-button press in the download list;
        /// grid_MouseLeftButtonUp opens the file only when press and release hit the same grid,
        /// then clears it.
        /// </summary>
        object DlMouseSender = new object();
        private void grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DlMouseSender = sender;
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(DlMouseSender == sender)
            {

                var item = (sender as FrameworkElement)!.DataContext as DownloadItemViewModel;
                if (item != null && item.IsCompleted)
                {
                    pupDownloadList.IsOpen = false;
                    OpenLocalFileEventArgs eventArgs = new OpenLocalFileEventArgs();
                    eventArgs.FileName = item.FileName;
                    eventArgs.Path = item.FilePath;

                    eventArgs.Uid = this.Uid;
                    AppManager.Instance.Messaging.OpenLocalFile.Publish(eventArgs);
                }
            }
            // Cleared after every release, so a later release with no matching press cannot open a
            // file.
            DlMouseSender = null;
        }
    }
}
