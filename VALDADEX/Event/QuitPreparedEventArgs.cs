/*
 * Carries the Uid of the view that the quit-prepared notice is about.
 */
using System;

namespace VALDADEX.Event
{
    public class QuitPreparedEventArgs : EventArgs
    {
        public string? Uid { get; set; }

        public QuitPreparedEventArgs(string uid)
        {
            Uid = uid;
        }
    }
}
