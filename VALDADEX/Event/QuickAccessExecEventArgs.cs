/*
 * Carries the URL to open, with an optional view Uid.
 */
using System;

namespace VALDADEX.Event
{
    /// <summary>
    ///     QuickAccess実行イベントの引数を定義するクラス
    /// </summary>
    public class QuickAccessExecEventArgs : EventArgs
    {
        public string Url { get; set; }
        public string? Uid { get; set; }

        /// <summary>
        /// Url starts as an empty string, so this constructor never hands out a null Url.
        /// </summary>
        public QuickAccessExecEventArgs()
        {
            Url = "";
        }

        public QuickAccessExecEventArgs(string url)
        {
            Url = url;
        }
    }
}
