/*
 * Carries the state of a download for a canceled notice: the bytes read, the file name and path,
 * the WebView2 interrupt reason, the download operation and the list item view model.
 */
using Microsoft.Web.WebView2.Core;
using System;

namespace VALDADEX.Event
{
    public class DownloadCanceledEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }

        public ulong ResultReadByte { get; set; }
        public string? FileName { get; set; }
        public string? FilePath { get; set; }
        public string? Uid { get; set; }


        public CoreWebView2DownloadInterruptReason DownloadInterruptReason { get; set; }

        public CoreWebView2DownloadOperation? DownloadOperation { get; set; }
        public DownloadItemViewModel SourceItem { get; set; }

        /// <summary>
        /// ResultReadByte starts at 0 and IsCanceled at false, so until the sender fills them in a
        /// handler sees a zero-byte result that is not canceled.
        /// </summary>
        public DownloadCanceledEventArgs()
        {
            ResultReadByte = 0;
            IsCanceled = false;
        }

        public DownloadCanceledEventArgs(CoreWebView2DownloadOperation dOpe)
        {
            ResultReadByte = 0;
            DownloadOperation = dOpe;
            IsCanceled = false;
        }
    }
}
