/*
 * Carries which way to switch tabs as one flag, which the constructor sets.
 */
using System;

namespace VALDADEX.Event
{
    // ChangeTabEventイベントの引数を定義するクラス
    public class ChangeTabEventArgs : EventArgs
    {
        public ChangeTabEventArgs(bool isForward)
        {
            IsForward = isForward;
        }

        public bool IsForward { get; set; }
    }
}
