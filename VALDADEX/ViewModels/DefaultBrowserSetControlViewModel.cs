/*
 * Backs a settings view that reports whether the secure browser is the system default browser,
 * sets the zoom ratio for new windows, and opens the operating system's default-browser settings.
 * Navigating to the view reads the default-browser state and, if it is not yet the default, starts
 * a timer that re-checks until it is. Navigating away stops the timer, unhooks it and drops it.
 * The chosen zoom percentage is stored in AppManager as a fraction.
 */
using Prism.Commands;
using Prism.Regions;
using VALDADEX.Views;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace VALDADEX.ViewModels
{
    public class DefaultBrowserSetControlViewModel : ViewModel, INavigationAware, IRegionMemberLifetime
    {

        /// <summary>
        /// Polls the default-browser state while the system settings are open; started only from
        /// OnNavigatedTo and stopped once IsDefault turns true.
        /// </summary>
        private DispatcherTimer Checker = new DispatcherTimer();

        private bool _isDefault;
        /// <summary>
        /// 規定のブラウザ使用中
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                SetProperty(ref _isDefault, value);
            }
        }

        private int _selectedZoomRatio;
        /// <summary>
        /// 規定のブラウザを使ったときの新規ウィンドウのズーム率
        /// </summary>
        public int SelectedZoomRatio
        {
            get
            {
                return _selectedZoomRatio;
            }
            set
            {
                // The list holds percentages, so they are divided by 100 for AppManager, e.g. 125
                // becomes 1.25.
                SetProperty(ref _selectedZoomRatio, value);
                AppManager.Instance.BrowserDefaultZoomRatio = (double)value / 100;
            }
        }

        /// <summary>
        /// Index into ZoomRatioList; the constructor sets it from the stored ratio, and setting it
        /// does not itself change SelectedZoomRatio or AppManager.
        /// </summary>
        private int _selectedZoomRatioIndex;

        public int SelectedZoomRatioIndex
        {
            get { return _selectedZoomRatioIndex; }
            set { SetProperty(ref _selectedZoomRatioIndex, value); }
        }


        /// <summary>
        /// Zoom choices in percent; index 7 is 100, the fallback the constructor uses.
        /// </summary>
        private ObservableCollection<int> _zoomRatioList = new ObservableCollection<int>()
        {
            25,33,50,67,75,80,90,100,110,125,150,175,200,250,300,400,500
        };

        /// <summary>
        /// ズーム率リスト
        /// </summary>
        public ObservableCollection<int> ZoomRatioList
        {
            get
            {
                return _zoomRatioList;
            }
            set
            {
                SetProperty(ref _zoomRatioList, value);

            }
        }

        /// <summary>
        /// 規定のブラウザに設定する
        /// </summary>
        public DelegateCommand RunSettingCommand { get; }

        public DefaultBrowserSetControlViewModel()
        {
            // Maps the stored fraction back to a list entry, e.g. 1.5 becomes 150 and index 10.
            // The cast truncates, so a ratio whose percentage is not exactly in the list falls
            // back to 100%.
            double ratio = AppManager.Instance.BrowserDefaultZoomRatio;

            int idx = _zoomRatioList.IndexOf((int)(ratio * 100));

            if (idx >= 0)
            {
                SelectedZoomRatioIndex = idx;
            }
            else
            {
                SelectedZoomRatioIndex = 7;
            }

            RunSettingCommand = new DelegateCommand(RunSetting);
            // The TimeSpan constructor here takes ticks of 100 nanoseconds, not milliseconds.
            Checker.Interval = new System.TimeSpan(1000);
            Checker.Tick += Checker_Tick;
        }

        /// <summary>
        /// Has no setter, so it stays false and Prism removes this view from the region when it is
        /// navigated away from.
        /// </summary>
        public bool KeepAlive { get; }

        /// <summary>
        /// Returning true lets Prism reuse an existing instance for every navigation request to
        /// this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Checker.Stop();
            Checker.Tick -= Checker_Tick;
            Checker = null;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsDefault = AppManager.Instance.AppOption.SecureBrowserIsDefaultBrowser();
            // If the secure browser is already the default, no polling is needed.
            if (IsDefault == false)
            {
                Checker.Start();
            }
        }

        private void RunSetting()
        {
            // Only opens the settings; the result is picked up by the timer in Checker_Tick.
            AppManager.Instance.AppOption.LaunchDefaultBrowserSetting();
        }

        private void Checker_Tick(object? sender, System.EventArgs e)
        {
            IsDefault = AppManager.Instance.AppOption.SecureBrowserIsDefaultBrowser();
            // Stops polling once the user has made the secure browser the default.
            if (IsDefault)
            {
                Checker.Stop();
            }
        }
    }
}
