/*
 * Carries only the Uid of the view that the closing-prepared notice is about.
 */
using System;

namespace VALDADEX.Event
{
    public class ClosingPreparedEventArgs : EventArgs
    {
        public string Uid { get; set; }

        public ClosingPreparedEventArgs(string uid)
        {
            Uid = uid;
        }
    }
}
