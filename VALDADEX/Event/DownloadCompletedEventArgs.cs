/*
 * Carries the state of a finished download: the bytes read, the file name and path, the WebView2
 * interrupt reason, the download operation and the list item view model.
 */
using System;
using Microsoft.Web.WebView2.Core;

namespace VALDADEX.Event
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }

        public ulong ResultReadByte { get; set; }
        public string? FileName { get; set; }
        public string? FilePath { get; set; }
        public string? Uid { get; set; }

        public CoreWebView2DownloadInterruptReason DownloadInterruptReason { get; set; }
        public CoreWebView2DownloadOperation? DownloadOperation { get; set; }
        public DownloadItemViewModel SourceItem { get; set; }

        public DownloadCompletedEventArgs()
        {
            ResultReadByte = 0;
            IsCanceled = false;
        }

        /// <summary>
        /// Keeps the WebView2 download operation so a handler can read it directly. The other
        /// fields stay at their defaults until the sender sets them.
        /// </summary>
        public DownloadCompletedEventArgs(CoreWebView2DownloadOperation dOpe)
        {
            ResultReadByte = 0;
            DownloadOperation = dOpe;
            IsCanceled = false;
        }
    }
}
