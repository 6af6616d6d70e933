/*
 * Carries status text with the Uid and URL of the view it belongs to. All three are nullable, and
 * the sender sets them after construction.
 */
using System;

namespace VALDADEX.Event
{
    /// <summary>
    ///     StatusTextChangedイベントの引数を定義するクラス
    /// </summary>
    public class StatusTextChangedEventArgs : EventArgs
    {
        public StatusTextChangedEventArgs()
        {
        }

        ~StatusTextChangedEventArgs()
        {
            StatusText = null;
        }

        public string? StatusText { get; set; }
        public string? Uid { get; set; }
        public string? Url { get; set; }
    }
}
