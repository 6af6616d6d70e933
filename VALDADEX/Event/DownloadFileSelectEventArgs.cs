/*
 * Carries the view Uid and the selected file view model, which is null until set.
 */
using System;

namespace VALDADEX.Event
{
    public class DownloadFileSelectEventArgs : EventArgs
    {
        public string? Uid { get; set; }

        public FileDirectoryViewModel? SelectedFile { get; set; }

        public DownloadFileSelectEventArgs()
        {
        }
    }
}
