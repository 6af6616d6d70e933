/*
 * Carries a window result flag, the Type of the window and the view Uid, all set after
 * construction.
 */
using System;

namespace VALDADEX.Event
{
    /// <summary>
    ///     窓を閉じるイベントの引数を定義するクラス
    /// </summary>
    public class WindowCloseEventArgs : EventArgs
    {
        public string? Uid { get; set; }
        public bool WindowResult { get; set; }

        public Type? WindowType { get; set; }

        public WindowCloseEventArgs()
        {
        }
    }
}
