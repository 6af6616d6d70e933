/*
 * Carries only the Uid of the view whose download icon is reset.
 */
using System;

namespace VALDADEX.Event
{
    public class ResetDownloadIconEventArgs : EventArgs
    {
        public string? Uid { get; set; }

        public ResetDownloadIconEventArgs()
        {
        }
    }
}
