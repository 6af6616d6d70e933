/*
 * Carries the Uid of a closed web page with three flags: IsProcessFailed, IsShortCut and
 * IsDlClose.
 */
using System;
using System.ComponentModel;

namespace VALDADEX.Event
{
    // WebpageClosedイベントの引数を定義するクラス
    public class WebpageClosedEventArgs : EventArgs
    {
        public WebpageClosedEventArgs()
        {
        }

        public WebpageClosedEventArgs(string? uid)
        {
            Uid = uid;
        }

        ~WebpageClosedEventArgs()
        {
        }

        public string? Uid { get; set; }

        /// <summary>
        /// DefaultValue only informs designers and serializers. Each flag starts false because that
        /// is the bool default.
        /// </summary>
        [DefaultValue(false)] public bool IsProcessFailed { get; set; }
        [DefaultValue(false)] public bool IsShortCut { get; set; }
        [DefaultValue(false)] public bool IsDlClose { get; set; }
    }
}
