namespace VALDADEX
{
    /// <summary>
    /// ダイアログの基底クラス。WindowResult に結果を持つ。
    /// </summary>
    public class WindowBase : Window
    {
        public bool? WindowResult { get; set; }
    }
}
