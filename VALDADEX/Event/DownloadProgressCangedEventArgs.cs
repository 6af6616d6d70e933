/*
 * Carries download progress as an integer ratio and an integer status code, plus a canceled flag.
 */
using System;

namespace VALDADEX.Event
{
    public class DownloadProgressCangedEventArgs : EventArgs
    {
        public int CurrentRatio { get; set; }
        public int DownloadStatus { get; set; }
        public bool IsCanceled { get; set; }

        public DownloadProgressCangedEventArgs()
        {
        }
    }
}
