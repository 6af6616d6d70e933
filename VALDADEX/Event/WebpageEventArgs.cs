/*
 * Carries a page URL and the view Uid, with the IsShortCut, IsDlClose and IsProcessFailed flags.
 */
using System;

namespace VALDADEX.Event
{
    public class WebpageEventArgs : EventArgs
    {
        /// <summary>
        /// Only IsShortCut comes from the caller. IsDlClose and IsProcessFailed are false after
        /// construction, and the sender sets Uid afterwards.
        /// </summary>
        public WebpageEventArgs(string url, bool isShortCut = false)
        {
            PageUrl = url;
            IsShortCut = isShortCut;
            IsDlClose = false;
            IsProcessFailed = false;

        }

        ~WebpageEventArgs()
        {
            PageUrl = null;
        }

        public string? PageUrl { get; set; }
        public bool IsShortCut { get; set; }
        public bool IsDlClose { get; set; }
        public bool IsProcessFailed { get; set; }
        public string? Uid { get; set; }
    }
}
