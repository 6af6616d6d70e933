/*
 * Code-behind of the hidden shell window; once loaded, it asks for the first browser window by
 * publishing OpenNewTab.
 */
using VALDADEX.Event;

namespace VALDADEX
{
    /// <summary>
    /// シェル。表示されない（1px の透明なウィンドウで、ダイアログのオーナーになる）。
    /// 最初のブラウザウィンドウを、起動URL（なければホーム）で開く。
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 二重起動やログインプロセスの起動に切り替えた場合は開かない
            if (AppManager.Instance.AppOption?.ChildProcess != true)
            {
                return;
            }
            var launchUrl = GrobalSettingInfo.GetInstance().LaunchUrl;
            var args = new OpenNewTabEventArgs(AppType.APP_BROWSER)
            {
                IsOpenNewWindow = true,
                IsActive = true,
                Url = string.IsNullOrEmpty(launchUrl) ? AppManager.Instance.HomeWELRITRAUrl : launchUrl,
            };
            AppManager.Instance.Messaging.OpenNewTab.Publish(args);
        }
    }
}
