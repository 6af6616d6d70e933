/*
 * Carries a local file's name and path, together with the Uid of the view it concerns.
 */
using System;

namespace VALDADEX.Event
{
    public class OpenLocalFileEventArgs : EventArgs
    {
        public string? Uid { get; set; }
        public string? FileName { get; set; }
        public string? Path { get; set; }


        public OpenLocalFileEventArgs()
        {
        }
    }
}
