/*
 * Carries the Uid of a loading view from the constructor. PageUrl stays null until the sender sets
 * it.
 */
using System;

namespace VALDADEX.Event
{
    public class WebpageLoadingEventArgs : EventArgs
    {
        public WebpageLoadingEventArgs(string uid)
        {
            Uid = uid;
        }

        ~WebpageLoadingEventArgs()
        {
        }

        public string? PageUrl { get; set; }
        public string? Uid { get; set; }
    }
}
