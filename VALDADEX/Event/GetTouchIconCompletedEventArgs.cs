/*
 * Carries a fetched touch icon as a WPF routed event argument. The image goes in the Favicon
 * property, next to the page title, the URL and the view Uid.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace VALDADEX.Event
{
    public class GetTouchIconCompletedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The routed event may be null here, and it is passed straight to the base RoutedEvent
        /// property.
        /// </summary>
        public GetTouchIconCompletedEventArgs(RoutedEvent? eve, string title, string url, BitmapImage img)
        {
            RoutedEvent = eve;
            PageTitle = title;
            PageUrl = url;
            Favicon = img;
        }

        ~GetTouchIconCompletedEventArgs()
        {
            Favicon = null;
            PageTitle = null;
            PageUrl = null;
        }

        public string PageTitle { get; set; }
        public string PageUrl { get; set; }
        public BitmapImage Favicon { get; set; }
        public string Uid { get; set; }
    }
}
