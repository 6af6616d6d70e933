/*
 * Carries a view Uid, an optional starting file path and a file-select mode flag for opening a
 * file browse list.
 */
using System;

namespace VALDADEX.Event
{
    public class OpenFileBrowseListEventArgs : EventArgs
    {
        public string? Uid { get; set; }
        public string? InitFilePath { get; set; }
        public bool IsFileSelectMode { get; set; }

        public OpenFileBrowseListEventArgs()
        {
        }
    }
}
