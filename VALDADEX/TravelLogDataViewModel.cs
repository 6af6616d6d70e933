/*
 * One back/forward history entry for binding; only Header and HeaderIcon raise change
 * notifications, so changes to SiteUrl or NavigationId after binding are not shown.
 */
using Prism.Mvvm;

namespace VALDADEX
{
    /// <summary>
    /// 戻る・進むの履歴の1項目
    /// </summary>
    public class TravelLogDataViewModel : BindableBase
    {
        private string _header;
        private ImageSource _headerIcon;

        public string Header { get => _header; set => SetProperty(ref _header, value); }
        public string SiteUrl { get; set; }
        /// <summary>Page.navigateToHistoryEntry に渡す履歴の ID</summary>
        public int NavigationId { get; set; }
        public ImageSource HeaderIcon { get => _headerIcon; set => SetProperty(ref _headerIcon, value); }
    }
}
