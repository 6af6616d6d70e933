/*
 * Carries a file selection result: the view Uid, a window result flag, and the chosen items, which
 * may be null.
 */
using System;
using System.Collections.Generic;

namespace VALDADEX.Event
{
    public class FileSelectEventArgs : EventArgs
    {
        public string? Uid { get; set; }
        public bool WindowResult { get; set; }
        public List<FileDirectoryViewModel>? FileList { get; set; }

        public FileSelectEventArgs()
        {
        }
    }
}
