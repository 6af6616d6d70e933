/*
 * Shows the about screen's version text and an update-check status for a Prism region view. The
 * constructor builds the current version string once. ChackNewerVersion moves CurrentState from
 * checking to either update-available or OK. It does this after a background delay, and the result
 * is applied back on the calling thread's synchronization context.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using VALDADEX.Events;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace VALDADEX.ViewModels
{
    /// <summary>
    /// アバウト画面のViewModelクラス。
    /// </summary>
    public class AboutControlViewModel : ViewModel, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Values that CurrentState can take: up to date (0), checking (1) and a newer version
        /// available (2).
        /// </summary>
        private static int STATE_UPDATE_OK = 0;
        private static int STATE_UPDATE_CHECK = 1;
        private static int STATE_UPDATE_AVALABLE = 2;

        // 生存設定(常に状態を維持する)
        public bool KeepAlive { get; } = false;

        // 画面状態
        private int _currentState = STATE_UPDATE_OK;
        public int CurrentState
        {
            get { return _currentState; }
            set { SetProperty(ref _currentState, value); }
        }

        // 現在のバージョン
        private string _currentVersion = "1.0.0";
        public string CurrentVersion
        {
            // The stored value has "Version " prepended, so a stored "1.2.3" reads as "Version
            // 1.2.3".
            get { return "Version " + _currentVersion; }
            set { SetProperty(ref _currentVersion, value); }
        }

        // 新しいバージョン
        private string _newerersion = "1.0.0";
        public string Newerersion
        {
            // The stored version is inserted into the localized UpdateAvailable format string each
            // time the property is read.
            get { return string.Format(Resources.ItemResource.UpdateAvailable, _newerersion); }
            set { SetProperty(ref _newerersion, value); }
        }

        // ダウンロードボタン
        public DelegateCommand ClickUpdateCommand { get; }

        public AboutControlViewModel()
        {
            // ダウンロードボタン コマンド作成
            ClickUpdateCommand = new DelegateCommand(ClickUpdate);

            // ビルドバーションの作成
            FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);
            string version = GrobalSettingInfo.GetInstance().AppVersion;
            if (!string.IsNullOrEmpty(version))
            {
                CurrentVersion = version.Substring(0, version.LastIndexOf("."));
            } 
            else
            {
                // Without an app version, the version comes from the executing assembly's file
                // version as major.minor.build.
                CurrentVersion = $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}.{versionInfo.FileBuildPart}";
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance instead of creating a new one for each
            // navigation.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Webダウンロードボタンのクリックイベント
        /// </summary>
        private void ClickUpdate()
        {
        }


        /// <summary>
        /// 新しいバージョンを確認する
        /// </summary>
        public void ChackNewerVersion()
        {
            // Set before the task starts, so the view shows the checking state during the delay.
            CurrentState = STATE_UPDATE_CHECK;
            // FromCurrentSynchronizationContext requires a synchronization context on the calling
            // thread, such as the UI thread. The continuation then sets the bound properties there
            // rather than on the pool thread.
            Task.Factory.StartNew(() =>
            {
                //デバッグ用: 5秒待つ
                System.Threading.Thread.Sleep(5000);
            }).ContinueWith(t =>
            {
                //デバッグ用: 2秒に一度バージョンを更新
                if (DateTime.Now.Second % 2 == 0)
                {
                    // Set before CurrentState so the update-available text already holds the new
                    // version when that state is shown.
                    Newerersion = "1.2.0";
                    CurrentState = STATE_UPDATE_AVALABLE;
                }
                else
                {
                    CurrentState = STATE_UPDATE_OK;
                }
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
