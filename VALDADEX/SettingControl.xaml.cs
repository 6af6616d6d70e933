/*
 * Settings tab view that puts a new scoped region manager on itself, then on Loaded passes that
 * manager to its SettingControlViewModel, which shows the selected page in it.
 */
using Prism.Regions;
using VALDADEX.ViewModels;

namespace VALDADEX
{
    /// <summary>
    /// 設定タブ。ページは設定用リージョンに表示する。タブごとにリージョンマネージャーを持つ。
    /// </summary>
    public partial class SettingControl : AppContainerBase
    {
        public SettingControl()
        {
            RegionManager.SetRegionManager(this, AppManager.Instance.AppRegionManager.CreateRegionManager());
            InitializeComponent();
            AppTye = AppType.APP_SETTING;
            Loaded += (s, e) => (DataContext as SettingControlViewModel)?.Attach(RegionManager.GetRegionManager(this));
        }
    }
}
