/*
 * Carries the details of a download that has started: the bytes read, the file name and path, the
 * WebView2 interrupt reason and the download operation.
 */
using Microsoft.Web.WebView2.Core;
using System;

namespace VALDADEX.Event
{
    public class DownloadStartedEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }

        public ulong ResultReadByte { get; set; }
        public string? FileName { get; set; }
        public string? FilePath { get; set; }
        public string? Uid { get; set; }   //View識別用uid

        public CoreWebView2DownloadInterruptReason DownloadInterruptReason { get; set; }

        public CoreWebView2DownloadOperation? DownloadOperation { get; set; }

        /// <summary>
        /// ResultReadByte starts at 0 and IsCanceled at false. The name, path and Uid stay null
        /// until the sender sets them.
        /// </summary>
        public DownloadStartedEventArgs()
        {
            ResultReadByte = 0;
            IsCanceled = false;
        }

        public DownloadStartedEventArgs(CoreWebView2DownloadOperation dOpe)
        {
            ResultReadByte = 0;
            DownloadOperation = dOpe;
            IsCanceled = false;
        }
    }
}
