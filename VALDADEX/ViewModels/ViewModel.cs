using Prism.Mvvm;

namespace VALDADEX.ViewModels
{
    /// <summary>
    /// 設定ページなどのビューモデルの基底クラス
    /// </summary>
    public class ViewModel : BindableBase
    {
    }
}
