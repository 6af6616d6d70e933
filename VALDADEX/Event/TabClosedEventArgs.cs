/*
 * Carries the Uid of the tab being closed and an IsCancel flag that starts false.
 */
using System;

namespace VALDADEX.Event
{
    /// <summary>
    ///     Tabを閉じるイベントの引数を定義するクラス
    /// </summary>
    public class TabClosedEventArgs : EventArgs
    {
        public TabClosedEventArgs()
        {
        }

        public TabClosedEventArgs(string? uid)
        {
            Uid = uid;
        }

        ~TabClosedEventArgs()
        {
        }

        public string? Uid { get; set; }
        /// <summary>
        /// The sender and every handler share this args object, so a value a handler writes here is
        /// what the sender reads back.
        /// </summary>
        public bool IsCancel { get; set; }
    }
}
