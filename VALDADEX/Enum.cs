namespace VALDADEX
{
    /// <summary>
    /// ShowWindowの定義
    /// </summary>
    internal enum SW
    {

        /// <summary>
        /// Values passed to the Win32 ShowWindow call, so each number must match the platform
        /// constant and must not be renumbered.
        /// </summary>
        HIDE = 0,
        SHOWNORMAL = 1,
        SHOWMINIMIZED = 2,
        SHOWMAXIMIZED = 3,
        SHOWNOACTIVATE = 4,

        SHOW = 5,
        MINIMIZE = 6,
        SHOWMINNOACTIVE = 7,
        SHOWNA = 8,
        RESTORE = 9,

        SHOWDEFAULT = 10,

    }

    /// <summary>
    /// 表示アプリケーションのタイプ列挙型
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// The following members number on from 0, so inserting a member in the middle shifts every
        /// later value.
        /// </summary>
        APP_HOME = 0,
        APP_BROWSER,
        APP_MAIL,
        APP_FILER,
        APP_EDIT_BOOKMARK,
        APP_HISTORY,
        APP_VIEWER,
        APP_QUICK_ACCESS,
        APP_SETTING,
        APP_ABOUT,
        /// <summary>
        /// Set apart from the sequential values so that new app types can be added before them
        /// without collision.
        /// </summary>
        APP_BLANK = 98,
        APP_INIT = 99,
    }


    /// <summary>
    /// 設定ページタイプ
    /// </summary>
    public enum SettingPageType
    {

        /// <summary>
        /// Implicit values follow declaration order; reordering changes the stored or compared
        /// numbers.
        /// </summary>
        ConnectionStatus = 0,

        SearchEngine,


        DefaultBrowser,


        About

    }

    /// <summary>
    /// 検索エンジンタイプ
    /// </summary>
    public enum SerachEngineType
    {
        /// <summary>
        /// Yahoo and Google take values 2 and 1 from declaration order.
        /// </summary>
        Bing = 0,
        Google,
        Yahoo


    }

    /// <summary>
    /// サイズ変更ペーンで、領域拡張のモードを指定します。
    /// </summary>
    public enum StrokeMode
    {

        /// <summary>
        /// 線の中央までの領域を基準として、線の両端にマウス検知のための10pxを追加して領域を拡張する。
        /// </summary>
        Middle,

        /// <summary>
        /// 線の中央までの領域を基準として、線の内側（線と反対側）にマウス検知のための10pxを追加して領域を拡張する。
        /// </summary>
        Inside,

        /// <summary>
        /// 線の外側を基準として、領域の外側に10px追加して領域を拡張する。
        /// </summary>
        Outside,

    }

    /// <summary>
    /// サイトの状態を表すアイコン
    /// </summary>
    public enum SiteStateIcon
    {

        /// <summary>
        /// 鍵マーク
        /// </summary>
        Secure,

        /// <summary>
        /// かぎかっこが閉じていないマーク（信用できないサイト）
        /// </summary>
        Insecure,

        /// <summary>
        /// エラー
        /// </summary>
        Error,


        /// <summary>
        /// 設定画面用
        /// </summary>
        Setting,


        /// <summary>
        /// History
        /// </summary>
        History,


        /// <summary>
        /// File Manager
        /// </summary>
        File,


        /// <summary>
        /// 不明なファイル
        /// </summary>
        Unknown,

        /// <summary>
        /// Search
        /// </summary>
        Search,

        /// <summary>
        /// Web File
        /// </summary>
        Web,
        /// <summary>
        /// Placed last so it does not change the values of the icons above.
        /// </summary>
        None

    }

}

namespace VALDADEX.ViewModels
{

    /// <summary>
    /// アイテムのソート順
    /// </summary>
    public enum SortKey
    {
        /// <summary>
        /// Holds both sort fields and sort directions (Ascending, Descending) in one enum, so a
        /// value alone does not say which kind it is.
        /// </summary>
        Name,
        LastModified,
        Size,
        TypeName,
        Path,
        SortOrder,
        Ascending,
        Descending,
        Host,
        Account,
    }

}
