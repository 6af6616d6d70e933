/*
 * Holds one shared set of publish/subscribe events that lets parts of the browser signal each
 * other without holding references to one another. Each property is a single event object created
 * with its MessagingCenter and never replaced, so a subscriber attached to Instance.X receives
 * every later Publish on that same X. All of these events carry an object payload, so publisher
 * and subscriber must agree on the EventArgs type passed; DownloadItemViewModel, for example,
 * publishes DownloadCompletedEventArgs and DownloadCanceledEventArgs on the download events.
 */
using VALDADEX.Events;

namespace ABSG_CORE3
{
    /// <summary>
    /// アプリケーション内のイベント。Publish は発行したスレッドで、購読者にその場で届ける。
    /// </summary>
    public class MessagingCenter
    {
        /// <summary>
        /// Created when the class is first used. The constructor stays public, so a separately
        /// constructed MessagingCenter has its own event objects, and subscribers of this instance
        /// never see what is published on it.
        /// </summary>
        public static MessagingCenter Instance { get; } = new MessagingCenter();

        /// <summary>
        /// Each property is get-only and initialized once, so a subscription taken at any time
        /// stays attached to the same event object for the life of the instance.
        /// </summary>
        public OpenNewTabEvent OpenNewTab { get; } = new OpenNewTabEvent();
        public DocumentTitleChangedEvent DocumentTitleChanged { get; } = new DocumentTitleChangedEvent();
        public WebpageLoadingEvent WebpageLoading { get; } = new WebpageLoadingEvent();
        public WebpageLoadedEvent WebpageLoaded { get; } = new WebpageLoadedEvent();
        public GetFaviconCompletedEvent GetFaviconCompleted { get; } = new GetFaviconCompletedEvent();
        public GetTouchIconCompletedEvent GetTouchIconCompleted { get; } = new GetTouchIconCompletedEvent();
        public SourceChangedEvent SourceChanged { get; } = new SourceChangedEvent();
        public WebpageClosedEvent WebpageClosed { get; } = new WebpageClosedEvent();
        public StatusTextChangedEvent StatusTextChanged { get; } = new StatusTextChangedEvent();
        public BrowserKeyDownEvent BrowserKeyDown { get; } = new BrowserKeyDownEvent();
        public TabClosedEvent TabClosed { get; } = new TabClosedEvent();
        public DownloadStartedEvent DownloadStarted { get; } = new DownloadStartedEvent();
        public DownloadCompletedEvent DownloadCompleted { get; } = new DownloadCompletedEvent();
        public DownloadCanceledEvent DownloadCanceled { get; } = new DownloadCanceledEvent();
        public DownloadProgressCangedEvent DownloadProgressCanged { get; } = new DownloadProgressCangedEvent();
        public DownloadFileSelectedEvent DownloadFileSelected { get; } = new DownloadFileSelectedEvent();
        public OpenFileBrowseListEvent OpenFileBrowseList { get; } = new OpenFileBrowseListEvent();
        public OpenLocalFileEvent OpenLocalFile { get; } = new OpenLocalFileEvent();
        public OpenFileOrDirectoryEvent OpenFileOrDirectory { get; } = new OpenFileOrDirectoryEvent();
        public ResetDownloadIconEvent ResetDownloadIcon { get; } = new ResetDownloadIconEvent();
        public FileSelectedEvent FileSelected { get; } = new FileSelectedEvent();
        public FileBrowserNavigateCompleteEvent FileBrowserNavigateComplete { get; } = new FileBrowserNavigateCompleteEvent();
        public ClosingPreparedEvent ClosingPrepared { get; } = new ClosingPreparedEvent();
        public QuitPreparedEvent QuitPrepared { get; } = new QuitPreparedEvent();
        public HistoryChangedEvent HistoryChanged { get; } = new HistoryChangedEvent();
        public SecurityStateChangedEvent SecurityStateChanged { get; } = new SecurityStateChangedEvent();
        public ZoomChangedEvent ZoomChanged { get; } = new ZoomChangedEvent();
    }
}
