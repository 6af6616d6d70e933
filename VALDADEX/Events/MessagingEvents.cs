/*
 * Declares the event types MessagingCenter exposes, each a Prism PubSubEvent with an object
 * payload. Because the payload is typed as object, the compiler does not check what is published:
 * a subscriber must cast the payload to the EventArgs type its publisher sends, and a wrong cast
 * fails only at run time. Each event has its own class, so two events never share subscribers even
 * though their payload types match.
 */
using Prism.Events;

// MessagingCenter のイベント。ペイロードは VALDADEX.Event の同名の EventArgs。
namespace VALDADEX.Events
{
    /// <summary>
    /// Empty bodies: all behaviour comes from PubSubEvent, and the class only gives the event its
    /// identity.
    /// </summary>
    public class OpenNewTabEvent : PubSubEvent<object> { }
    public class DocumentTitleChangedEvent : PubSubEvent<object> { }
    public class WebpageLoadingEvent : PubSubEvent<object> { }
    public class WebpageLoadedEvent : PubSubEvent<object> { }
    public class GetFaviconCompletedEvent : PubSubEvent<object> { }
    public class GetTouchIconCompletedEvent : PubSubEvent<object> { }
    public class SourceChangedEvent : PubSubEvent<object> { }
    public class WebpageClosedEvent : PubSubEvent<object> { }
    public class StatusTextChangedEvent : PubSubEvent<object> { }
    public class BrowserKeyDownEvent : PubSubEvent<object> { }
    public class TabClosedEvent : PubSubEvent<object> { }
    public class DownloadStartedEvent : PubSubEvent<object> { }
    public class DownloadCompletedEvent : PubSubEvent<object> { }
    public class DownloadCanceledEvent : PubSubEvent<object> { }
    public class DownloadProgressCangedEvent : PubSubEvent<object> { }
    public class DownloadFileSelectedEvent : PubSubEvent<object> { }
    public class OpenFileBrowseListEvent : PubSubEvent<object> { }
    public class OpenLocalFileEvent : PubSubEvent<object> { }
    public class OpenFileOrDirectoryEvent : PubSubEvent<object> { }
    public class ResetDownloadIconEvent : PubSubEvent<object> { }
    public class FileSelectedEvent : PubSubEvent<object> { }
    public class FileBrowserNavigateCompleteEvent : PubSubEvent<object> { }
    public class ClosingPreparedEvent : PubSubEvent<object> { }
    public class QuitPreparedEvent : PubSubEvent<object> { }
    public class HistoryChangedEvent : PubSubEvent<object> { }
    public class SecurityStateChangedEvent : PubSubEvent<object> { }
    public class ZoomChangedEvent : PubSubEvent<object> { }
}
