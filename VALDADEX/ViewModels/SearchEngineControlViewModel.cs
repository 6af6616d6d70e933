/*
 * Settings page that binds every SerachEngineType value to AppManager.Instance.SerachEngine and
 * holds no state of its own. It re-reads the current engine on each navigation and, with KeepAlive
 * and IsNavigationTarget false, is built anew each time.
 */
using Prism.Regions;

namespace VALDADEX.ViewModels
{
    /// <summary>
    /// 検索エンジンの設定画面のViewModelクラス。選んだエンジンはアドレスバーの検索に使われ、終了時に保存される。
    /// </summary>
    public class SearchEngineControlViewModel : ViewModel, INavigationAware, IRegionMemberLifetime
    {
        public bool KeepAlive { get; } = false;

        public IReadOnlyList<SerachEngineType> Engines { get; } = Enum.GetValues<SerachEngineType>();

        public SerachEngineType SelectedEngine
        {
            get => AppManager.Instance.SerachEngine;
            set
            {
                AppManager.Instance.SerachEngine = value;
                RaisePropertyChanged();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RaisePropertyChanged(nameof(SelectedEngine));
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
