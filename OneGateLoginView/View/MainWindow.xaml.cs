/*
 * Hosts the shared MainViewModel in a WPF window, reacts to messenger messages and to three window
 * messages, and keeps a hidden WinForms form that collects an autofilled credential. The
 * constructor registers for every message type and shows that form off-screen. When the form
 * closes, its credential goes to IContextService and the view model navigates on. Closing is
 * cancelled while canClose is false, and Closed awaits the view model's close command before
 * shutting the application down.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CsCore;
using OneGateLogin;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace OneGateLoginView.View
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window,
    IRecipient<QuitMessage>, IRecipient<TaskBarChangeMessage>,
    IRecipient<HideMessage>, IRecipient<ShowMessage>, IRecipient<CanCloseMessage>
    {
        /// <summary>
        /// These ids lie above WM_USER (0x400) and are handled in WndProc; 0x501 answers through
        /// its return value, while the other two only trigger an action.
        /// </summary>
        const int WM_HIDE_LOGIN_PROCESS = 0x500;
        const int WM_SECURE_BROWSER_IS_DEFAULT_BROWSER = 0x501;
        const int WM_LAUNCH_DEFAULT_BROWSER_SETTING = 0x502;

        readonly MainViewModel viewModel;
        AutofillForm autofillForm = new AutofillForm();

        /// <summary>
        /// A CanCloseMessage sets this, and a QuitMessage forces it back to true before it closes
        /// the window.
        /// </summary>
        bool canClose = true;

        public MainWindow()
        {
            this.viewModel = Ioc.Default.GetRequiredService<MainViewModel>();

            InitializeComponent();

            this.DataContext = viewModel;
            this.Title = Properties.Resources.RcStrWindowTitle;

            // メッセンジャーへ登録
            WeakReferenceMessenger.Default.RegisterAll(this);

            //WindowMessageを受け取る
            System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();

            // At 1x1 pixels and -10000,-10000, the form is shown and gets window handles without
            // being visible.
            autofillForm.FormClosed += AutofillForm_FormClosed;
            autofillForm.Size = new System.Drawing.Size(1, 1);
            autofillForm.Location = new System.Drawing.Point(-10000, -10000);
            autofillForm.Show();

            // 投げてきたメッセージでイベントが呼ばれる
            Loaded += (object o, RoutedEventArgs e) =>
            {
                viewModel.LoadedCommand.Execute(null);
                // The window handle exists only once the window is loaded, so the hook is added
                // here rather than in the constructor.
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle); // Window Handle
                source.AddHook(WndProc);
            };

            // Taskbarに登録されていない状態で、Rotationが動いているとエラーが出る
            // プロダクト側で対応できる場合は削除していただいて差し支えありません
            // 回避策としてはTryCatchをつけるとログ出力はされるものの、エラー表示にはならない
            try
            {
                TaskbarItemInfo = new TaskbarItemInfo();
            }
            catch
            {
            }

            // The program ends once the sandbox is deactivated, not when the window goes.
            Closed += async (object? o, EventArgs e) =>
            {
                await viewModel.ClosedCommand.ExecuteAsync(null);
                Application.Current?.Shutdown();
            };

            Closing += (object o, System.ComponentModel.CancelEventArgs e) =>
            {
                if (canClose)
                {
                    return;
                }
                // Cancelling keeps the window open while the last CanCloseMessage carried false.
                e.Cancel = true;
            };
        }

        private void AutofillForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Hide also closes this form, so hiding the window lands here too: it stores whatever
            // text was typed, possibly empty, and navigates.
            Ioc.Default.GetRequiredService<IContextService>().SetAutofilledCredential(autofillForm.Creadential);
            viewModel.NavigateOneGateLogin();
        }

        void IRecipient<QuitMessage>.Receive(QuitMessage message)
        {
            Logger.Instance.WriteDebugLog("Received QuitMessage");
            // The work is marshalled to the UI thread. canClose is set first so that the Closing
            // handler lets this close through.
            Dispatcher.Invoke(() =>
            {
                canClose = true;
                this.Close();
            });
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_HIDE_LOGIN_PROCESS:
                    Logger.Instance.WriteDebugLog("WM_HIDE_LOGIN_PROCESS");
                    this.Hide();
                    break;

                case WM_SECURE_BROWSER_IS_DEFAULT_BROWSER:
                    // Setting handled makes WPF return this value: 1 when the secure browser is
                    // the default browser, otherwise 0.
                    handled = true;
                    if (!Util.SecureBrowserIsDefaultBrowser())
                    {
                        return IntPtr.Zero;
                    }
                    return new IntPtr(1);

                case WM_LAUNCH_DEFAULT_BROWSER_SETTING:
                    Logger.Instance.WriteDebugLog("WM_LAUNCH_DEFAULT_BROWSER_SETTING");
                    Util.LaunchDefaultBrowserSetting();
                    break;

                default:
                    break;
            }

            return IntPtr.Zero;
        }

        void IRecipient<TaskBarChangeMessage>.Receive(TaskBarChangeMessage message)
        {
            // This is null when creating it in the constructor threw. The error state shows a full
            // bar, and any other state shows a normal, empty one.
            if (TaskbarItemInfo == null)
            {
                return;
            }

            if (message.Value == TaskBarState.Error)
            {
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                TaskbarItemInfo.ProgressValue = 1;
            }
            else
            {
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                TaskbarItemInfo.ProgressValue = 0;
            }
        }

        void Hide()
        {
            base.Hide();
            try
            {
                // Any exception from closing the form is swallowed, so hiding never fails on it.
                autofillForm.Close();
            }
            catch
            {
            }
        }

        void IRecipient<HideMessage>.Receive(HideMessage message)
        {
            Dispatcher.Invoke(() =>
            {
                Hide();
            });
        }

        void IRecipient<ShowMessage>.Receive(ShowMessage message)
        {
            Dispatcher.Invoke(() =>
            {
                Logger.Instance.WriteDebugLog("Show main window");
                Show();
                // Switching Topmost on and then off brings the window to the front without leaving
                // it always on top.
                Topmost = true;
                Topmost = false;
                Activate();
            });
        }

        void IRecipient<CanCloseMessage>.Receive(CanCloseMessage message)
        {
            canClose = message.Value;
        }
    }
}
