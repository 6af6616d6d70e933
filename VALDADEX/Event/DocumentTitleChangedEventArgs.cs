/*
 * Carries a page's title, URL, favicon and top-frame flag. The firing URL and the view Uid are not
 * constructor parameters, so the sender sets them afterwards.
 */
using System;
using System.Windows.Media.Imaging;

namespace VALDADEX.Event
{
    public class DocumentTitleChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves every property null or false for the sender to fill in.
        /// </summary>
        public DocumentTitleChangedEventArgs()
        {
        }

        public DocumentTitleChangedEventArgs(string title, string url, BitmapImage img, bool isTop)
        {
            PageTitle = title;
            PageUrl = url;
            Favicon = img;
            IsTopFrame = isTop;
        }

        /// <summary>
        /// The finalizer clears the string, image and Uri references, and leaves IsTopFrame and Uid
        /// as they are.
        /// </summary>
        ~DocumentTitleChangedEventArgs()
        {
            PageTitle = null;
            PageUrl = null;
            Favicon = null;
            EventFireUrl = null;
        }

        public string PageTitle { get; set; }
        public string PageUrl { get; set; }
        public BitmapImage Favicon { get; set; }
        public bool IsTopFrame { get; set; }
        public Uri EventFireUrl { get; set; }
        public string Uid { get; set; }
    }
}
