/*
 * Describes an item to open by name and path, with a directory flag. For zip contents it adds the
 * IsZip and IsRootZipFile flags and the source zip path.
 */
using System;

namespace VALDADEX.Event
{
    public class OpenFileOrDirectoryEventArgs : EventArgs
    {
        public string? Uid { get; set; }
        public string? FileName { get; set; }
        public string? Path { get; set; }
        public bool IsDirectory { get; set; }

        public bool IsZip { get; set; }
        public bool IsRootZipFile { get; set; }
        public string? SourceZipPath { get; set; }

        public OpenFileOrDirectoryEventArgs()
        {
        }
    }
}
