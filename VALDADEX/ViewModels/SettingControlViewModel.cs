/*
 * Settings tab view model that maps each SettingPageType to a view name and asks the tab's own
 * region manager to show it in SettingRegion. Navigation waits until Attach supplies the manager;
 * after that each change of SelectedPage navigates.
 */
using Prism.Regions;
using VALDADEX.Resources;

namespace VALDADEX.ViewModels
{
    /// <summary>
    /// 設定タブ。選んだページを設定用リージョンに表示する。
    /// </summary>
    public class SettingControlViewModel : ViewModel
    {
        public const string RegionName = "SettingRegion";

        /// <summary>
        /// Every page offered in Pages needs an entry here, or Navigate throws KeyNotFoundException
        /// when that page is selected.
        /// </summary>
        private static readonly Dictionary<SettingPageType, string> Views = new Dictionary<SettingPageType, string>
        {
            [SettingPageType.ConnectionStatus] = "ConnectStatusControl",
            [SettingPageType.SearchEngine] = "SearchEngineControl",
            [SettingPageType.DefaultBrowser] = "DefaultBrowserSetControl",
            [SettingPageType.About] = "AboutControl",
        };

        private SettingPageType _selectedPage;
        private IRegionManager regionManager;

        public SettingControlViewModel(SettingPageType initialPage)
        {
            _selectedPage = initialPage;
        }

        public List<KeyValuePair<SettingPageType, string>> Pages { get; } = new List<KeyValuePair<SettingPageType, string>>
        {
            new(SettingPageType.ConnectionStatus, ItemResource.ConnectionStatus),
            new(SettingPageType.SearchEngine, ItemResource.SearchEngine),
            new(SettingPageType.DefaultBrowser, ItemResource.DefaultBrowser),
            new(SettingPageType.About, ItemResource.About),
        };

        public SettingPageType SelectedPage
        {
            get => _selectedPage;
            set
            {
                // Only a real change navigates, so picking the current page again does nothing.
                if (SetProperty(ref _selectedPage, value))
                {
                    Navigate();
                }
            }
        }

        /// <summary>設定タブが表示されたら、そのリージョンマネージャーで選択中のページを表示する</summary>
        public void Attach(IRegionManager manager)
        {
            // Only the first manager is kept, so later Loaded events don't navigate again.
            if (regionManager == null)
            {
                regionManager = manager;
                Navigate();
            }
        }

        private void Navigate()
        {
            // Before Attach the manager is null and the call is skipped; Attach then shows the
            // initial page.
            regionManager?.RequestNavigate(RegionName, Views[SelectedPage], null);
        }
    }
}
