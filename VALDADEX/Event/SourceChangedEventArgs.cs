/*
 * Carries the page URL a source change reports, set by the constructor. The sender sets the view
 * Uid afterwards.
 */
using System;

namespace VALDADEX.Event
{
    public class SourceChangedEventArgs : EventArgs
    {
        public SourceChangedEventArgs(string url)
        {
            PageUrl = url;
        }

        ~SourceChangedEventArgs()
        {
            PageUrl = null;
        }

        public string? PageUrl { get; set; }
        public string? Uid { get; set; }
    }
}
