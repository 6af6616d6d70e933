/*
 * Carries a fetched favicon as a WPF routed event argument, with the page title and URL and the
 * view Uid. The icon can also be held as a raw stream and as a second bitmap.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VALDADEX.Event
{
    public class GetFaviconCompletedEventArgs : RoutedEventArgs
    {
        public GetFaviconCompletedEventArgs()
        {
        }

        /// <summary>
        /// Assigns the base RoutedEvent so these args can travel through WPF routing. Uid,
        /// FaviconStream and FaviconBitmapImage stay null here.
        /// </summary>
        public GetFaviconCompletedEventArgs(RoutedEvent eve, string title, string url, BitmapImage img)
        {
            RoutedEvent = eve;
            PageTitle = title;
            PageUrl = url;
            Favicon = img;
        }

        ~GetFaviconCompletedEventArgs()
        {
            Favicon = null;
            PageTitle = null;
            PageUrl = null;
        }

        public string PageTitle { get; set; }
        public string PageUrl { get; set; }
        public BitmapImage Favicon { get; set; }
        public string Uid { get; set; }
        public Stream FaviconStream { get; set; }
        public BitmapImage FaviconBitmapImage { get; set; }
    }
}
