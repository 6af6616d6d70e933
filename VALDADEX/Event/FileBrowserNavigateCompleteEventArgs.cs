/*
 * Carries where a file browser navigation ended: the Prism NavigationContext, the path, and an
 * in-zip flag with the source zip path.
 */
using Prism.Regions;
using System;

namespace VALDADEX.Event
{
    public class FileBrowserNavigateCompleteEventArgs : EventArgs
    {
        public NavigationContext? Context { get; set; }
        public string? Path { get; set; }
        public bool InZip { get; set; }
        public string? SourceZipPath { get; set; }

        public FileBrowserNavigateCompleteEventArgs()
        {
        }
    }
}
