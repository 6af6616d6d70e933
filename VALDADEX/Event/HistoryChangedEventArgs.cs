/*
 * Names by Uid the view whose history changed, with an optional URL.
 */
using System;

namespace VALDADEX.Event
{
    public class HistoryChangedEventArgs : EventArgs
    {
        public HistoryChangedEventArgs()
        {
        }

        public HistoryChangedEventArgs(string uid)
        {
            Uid = uid;
        }
        public HistoryChangedEventArgs(string uid, string url)
        {
            Uid = uid;
            Url = url;
        }
        ~HistoryChangedEventArgs()
        {
        }

        public string Uid { get; set; }
        /// <summary>
        /// Url defaults to an empty string, so the parameterless and one-argument constructors
        /// still leave it non-null.
        /// </summary>
        public string Url { get; set; } = "";
    }
}
