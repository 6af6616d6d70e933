/*
 * Tracks one WebView2 download for the download list: bytes received, the end state and a cached
 * file-type icon. UpdateProgress must be called once to hook the operation's events; after that
 * BytesReceivedChanged feeds CurrentProgress and StateChanged drives the single move out of the
 * downloading state. That move publishes DownloadCompleted for a finished download and
 * DownloadCanceled for any other end state, copying FileName, FilePath and BrowserUid, so those
 * should be set before the download ends.
 */
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Prism.Commands;
using Prism.Mvvm;
using VALDADEX.Event;
using VALDADEX.NativeApi;

namespace VALDADEX
{
    /// <summary>
    /// ダウンロード1件。CoreWebView2DownloadOperation を追い、完了・中断を通知する。
    /// </summary>
    public class DownloadItemViewModel : BindableBase
    {
        private readonly CoreWebView2DownloadOperation operation;
        private long _currentProgress;
        /// <summary>
        /// Starts true and is only ever set to false, in StateChanged; it guards both the one-time
        /// end notification and CancelDownload.
        /// </summary>
        private bool _isDownloading = true;
        private bool _isCompleted;
        private ImageSource _icon;

        public DownloadItemViewModel(CoreWebView2DownloadOperation operation)
        {
            this.operation = operation;
            CancelCommand = new DelegateCommand(CancelDownload);
        }

        public string BrowserUid { get; set; }
        public Win32.BINDSTATUS Status { get; set; }
        public ulong MaxProgress { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public DateTime UpdateDate { get; set; }
        public ICommand CancelCommand { get; }

        public long CurrentProgress
        {
            get => _currentProgress;
            set
            {
                SetProperty(ref _currentProgress, value);
                // ProgressRatio is computed from CurrentProgress, so its change is raised here as
                // well. Example: MaxProgress 2000 with 500 bytes received gives 500 * 100 / 2000 =
                // 25.
                RaisePropertyChanged(nameof(ProgressRatio));
            }
        }

        /// <summary>進捗率（%）。サイズ不明なら 0。</summary>
        public int ProgressRatio => MaxProgress == 0 ? 0 : (int)(CurrentProgress * 100 / (long)MaxProgress);

        public bool IsDownloading { get => _isDownloading; private set => SetProperty(ref _isDownloading, value); }
        public bool IsCompleted { get => _isCompleted; private set => SetProperty(ref _isCompleted, value); }
        public ImageSource Icon { get => _icon; private set => SetProperty(ref _icon, value); }

        /// <summary>ファイル種別のアイコン（拡張子ごとにキャッシュする）</summary>
        public void SetIcon()
        {
            // The key is the lower-cased extension, so "a.PDF" and "b.pdf" share one cached icon.
            var key = Path.GetExtension(FileName).ToLowerInvariant();
            var cache = AppManager.Instance.IconCacheDic;
            // The dictionary is shared by all items, so lookup and insert run under a lock on it.
            // A null icon from ShellIcon is stored too and is not asked for again.
            lock (cache)
            {
                if (!cache.TryGetValue(key, out var icon))
                {
                    icon = ShellIcon.GetIcon(FileName, false);
                    cache[key] = icon;
                }
                Icon = icon;
            }
        }

        public void CancelDownload()
        {
            // After the download has ended, cancel does nothing.
            if (IsDownloading)
            {
                operation.Cancel();
            }
        }

        /// <summary>受信バイト数と状態の変化を追う</summary>
        public void UpdateProgress()
        {
            // Call once per item: each call adds another pair of handlers.
            operation.BytesReceivedChanged += (s, e) => CurrentProgress = operation.BytesReceived;
            operation.StateChanged += (s, e) => StateChanged();
            // Checks the state right away, so a download that had already ended before the
            // handlers were attached is still reported.
            StateChanged();
        }

        private void StateChanged()
        {
            // The body runs at most once: after IsDownloading turns false, every later state
            // change returns here.
            if (!IsDownloading || operation.State == CoreWebView2DownloadState.InProgress)
            {
                return;
            }
            IsDownloading = false;
            // The final count is read straight from the operation instead of waiting for another
            // BytesReceivedChanged.
            CurrentProgress = operation.BytesReceived;
            UpdateDate = DateTime.Now;
            if (operation.State == CoreWebView2DownloadState.Completed)
            {
                IsCompleted = true;
                AppManager.Instance.Messaging.DownloadCompleted.Publish(new DownloadCompletedEventArgs(operation)
                {
                    FileName = FileName,
                    FilePath = FilePath,
                    Uid = BrowserUid,
                    ResultReadByte = (ulong)operation.BytesReceived,
                    SourceItem = this,
                });
            }
            else
            {
                // Every end state other than Completed, an interruption included, is reported as a
                // cancel with IsCanceled true and the operation's InterruptReason.
                AppManager.Instance.Messaging.DownloadCanceled.Publish(new DownloadCanceledEventArgs(operation)
                {
                    FileName = FileName,
                    FilePath = FilePath,
                    Uid = BrowserUid,
                    IsCanceled = true,
                    DownloadInterruptReason = operation.InterruptReason,
                    ResultReadByte = (ulong)operation.BytesReceived,
                    SourceItem = this,
                });
            }
        }
    }
}
