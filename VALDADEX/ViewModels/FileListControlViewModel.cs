/*
 * View model for a file list page in a Prism region. Each navigation reads the path, owner Uid,
 * ZIP flags and selection mode from the parameters, reloads Items from a folder or a ZIP archive,
 * and publishes FileBrowserNavigateComplete. Selection changes and opening an item go out as
 * MessagingCenter events tagged with OwnerUid; the other commands act on the selected items' files
 * directly. Selected uses SelectedFileList when it has entries and the single SelectedFile
 * otherwise. Errors while listing, deleting or running per-item actions are logged rather than
 * thrown.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using ABSG_CORE3;
using Prism.Commands;
using Prism.Regions;
using VALDADEX.Event;
using VALDADEX.Models;
using VALDADEX.Resources;

namespace VALDADEX.ViewModels
{
    /// <summary>
    /// ファイルブラウザの一覧。ナビゲーションのパラメータで、フォルダー、ZIP ファイルのルート、ZIP の中のフォルダーを表示する。
    /// </summary>
    public class FileListControlViewModel : ViewModel, INavigationAware, IRegionMemberLifetime
    {
        private FileDirectoryViewModel _selectedFile;
        private NavigationContext context;

        public FileListControlViewModel()
        {
            OpenCommand = new DelegateCommand(Open);
            OpenWithAppCommand = new DelegateCommand(() => ForEachSelected(x => AppManager.Instance.RunAssociateApp(x.FilePath)));
            CopyCommand = new DelegateCommand(Copy);
            // Copies the selected paths, one per line, with 5 clipboard retries.
            CopyPathCommand = new DelegateCommand(() => SysUtil.TrySetObjectToClipboad(string.Join(Environment.NewLine, Selected().Select(x => x.FilePath)), 5));
            ExtractCommand = new DelegateCommand(Extract);
            // "/select," makes Explorer open the containing folder with the item highlighted; the
            // process handle is disposed at once.
            ShowInFolderCommand = new DelegateCommand(() => ForEachSelected(x => Process.Start("explorer.exe", $"/select,\"{x.FilePath}\"")?.Dispose()));
            DeleteCommand = new DelegateCommand(Delete);
            RefreshCommand = new DelegateCommand(Refresh);
        }

        /// <summary>
        /// False makes Prism remove this view from the region when it navigates away.
        /// </summary>
        public bool KeepAlive => false;

        public ObservableCollection<FileDirectoryViewModel> Items { get; } = new ObservableCollection<FileDirectoryViewModel>();

        public string OwnerUid { get; private set; }
        public string CurrentPath { get; private set; }
        public bool InZip { get; private set; }
        public string SourceZipPath { get; private set; }
        public bool IsFileSelectMode { get; private set; }
        public bool IsMulti { get; private set; }
        /// <summary>
        /// Extended lets the list pick several items with Ctrl or Shift; Single allows one.
        /// </summary>
        public SelectionMode SelectionMode => IsMulti ? SelectionMode.Extended : SelectionMode.Single;

        public List<FileDirectoryViewModel> SelectedFileList { get; set; } = new List<FileDirectoryViewModel>();

        public FileDirectoryViewModel SelectedFile
        {
            get => _selectedFile;
            set
            {
                SetProperty(ref _selectedFile, value);
                // Publishes on every set, including null or an unchanged value, so listeners for
                // OwnerUid always get the current selection.
                MessagingCenter.Instance.DownloadFileSelected.Publish(new DownloadFileSelectEventArgs { Uid = OwnerUid, SelectedFile = value });
            }
        }

        // 一覧のコンテキストメニュー（項目の順番は FileListControl が表示を切り替える順）
        public ICommand OpenCommand { get; }
        public ICommand OpenWithAppCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand CopyPathCommand { get; }
        public ICommand ExtractCommand { get; }
        public ICommand ShowInFolderCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Returning false makes Prism build a new view for each navigation instead of reusing this
        /// one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            context = navigationContext;
            var parameters = navigationContext.Parameters;
            CurrentPath = parameters.GetValueOrDefault("path") as string;
            OwnerUid = parameters.GetValueOrDefault("Uid") as string;
            // A missing or non-bool parameter reads as false.
            InZip = parameters.GetValueOrDefault("InZip") as bool? ?? false;
            SourceZipPath = parameters.GetValueOrDefault("sourceZip") as string;
            IsFileSelectMode = parameters.GetValueOrDefault("InSelMode") as bool? ?? false;
            IsMulti = parameters.GetValueOrDefault("IsMulti") as bool? ?? false;
            // SelectionMode is computed from IsMulti, which raises no notification itself.
            RaisePropertyChanged(nameof(SelectionMode));
            // Items are reloaded before the completion event, so subscribers see the new list.
            Refresh();
            MessagingCenter.Instance.FileBrowserNavigateComplete.Publish(new FileBrowserNavigateCompleteEventArgs
            {
                Context = navigationContext,
                Path = CurrentPath,
                InZip = InZip,
                SourceZipPath = SourceZipPath,
            });
        }

        /// <summary>
        /// 表示中の場所の項目を読み直す。フォルダーが先、名前順。
        /// </summary>
        public void Refresh()
        {
            Items.Clear();
            try
            {
                // Three cases: a plain folder; InZip without a source archive, where CurrentPath
                // is the ZIP file and its root is listed; InZip with a source, where CurrentPath
                // is the folder prefix inside SourceZipPath.
                var items = !InZip ? ListFolder(CurrentPath)
                    : string.IsNullOrEmpty(SourceZipPath) ? ListZip(CurrentPath, "")
                    : ListZip(SourceZipPath, CurrentPath);
                // Ordering by !IsDirectory puts folders (false) before files (true), then names
                // ignoring case, e.g. b.txt, Docs, A.zip becomes Docs, A.zip, b.txt.
                foreach (var item in items.OrderBy(x => !x.IsDirectory).ThenBy(x => x.FileName, StringComparer.CurrentCultureIgnoreCase))
                {
                    Items.Add(item);
                }
            }
            catch (Exception e)
            {
                // OrderBy reads all entries before the first Add, so a failed listing leaves Items
                // empty.
                CsCore.Logger.Instance.WriteErrorLog(e.ToString());
            }
        }

        private static IEnumerable<FileDirectoryViewModel> ListFolder(string path)
        {
            // Folders come first, then files; only files with a .zip extension in any case get
            // IsRootZipFile, which Open and Extract pass on or use.
            var folder = new DirectoryInfo(path);
            return folder.GetDirectories().Select(x => new FileDirectoryViewModel
            {
                FilePath = x.FullName,
                FileName = x.Name,
                IsDirectory = true,
                LastModified = x.LastWriteTime,
            }).Concat(folder.GetFiles().Select(x => new FileDirectoryViewModel
            {
                FilePath = x.FullName,
                FileName = x.Name,
                IsRootZipFile = string.Equals(x.Extension, ".zip", StringComparison.OrdinalIgnoreCase),
                Size = x.Length,
                LastModified = x.LastWriteTime,
            }));
        }

        private static IEnumerable<FileDirectoryViewModel> ListZip(string zipPath, string prefix)
        {
            // Entries get IsZip and the archive path in SouceFilePath, which Open, Copy, Extract
            // and Delete use to treat them apart from files on disk.
            return ZipFolder.List(zipPath, prefix).Select(x => new FileDirectoryViewModel
            {
                FilePath = x.FullName,
                FileName = x.Name,
                IsDirectory = x.IsDirectory,
                IsZip = true,
                SouceFilePath = zipPath,
                Size = x.Length,
                LastModified = x.LastWriteTime,
            });
        }

        /// <summary>ダブルクリック、または「開く」：フォルダーや ZIP には入り、ファイルは開く</summary>
        public void Open()
        {
            var item = SelectedFile;
            if (item == null)
            {
                return;
            }
            // Navigates nothing itself; the subscriber for OwnerUid decides whether to enter a
            // folder or ZIP or open the file. SourceZipPath is empty for items on disk.
            MessagingCenter.Instance.OpenFileOrDirectory.Publish(new OpenFileOrDirectoryEventArgs
            {
                Uid = OwnerUid,
                FileName = item.FileName,
                Path = item.FilePath,
                IsDirectory = item.IsDirectory,
                IsZip = item.IsZip,
                IsRootZipFile = item.IsRootZipFile,
                SourceZipPath = item.IsZip ? item.SouceFilePath : "",
            });
        }

        private IEnumerable<FileDirectoryViewModel> Selected()
        {
            // A null SelectedFileList counts as empty, because the ?. makes the comparison false.
            return SelectedFileList?.Count > 0 ? SelectedFileList : SelectedFile != null ? new[] { SelectedFile } : Array.Empty<FileDirectoryViewModel>();
        }

        private void ForEachSelected(Action<FileDirectoryViewModel> action)
        {
            // Iterates a snapshot; an exception on one item is logged and the remaining items
            // still run.
            foreach (var item in Selected().ToList())
            {
                try
                {
                    action(item);
                }
                catch (Exception e)
                {
                    CsCore.Logger.Instance.WriteErrorLog(e.ToString());
                }
            }
        }

        private void Copy()
        {
            var files = new StringCollection();
            // ZIP entries are left out, so only items on disk go to the clipboard as a file drop
            // list.
            files.AddRange(Selected().Where(x => !x.IsZip).Select(x => x.FilePath).ToArray());
            var data = new DataObject();
            data.SetFileDropList(files);
            SysUtil.TrySetObjectToClipboad(data, 5);
        }

        /// <summary>ZIP の項目（または ZIP ファイル全体）を、ZIP ファイルと同じフォルダーに展開する</summary>
        private void Extract()
        {
            ForEachSelected(x =>
            {
                // A whole .zip goes into a subfolder named after it, e.g. D:\dl\a.zip into
                // D:\dl\a, overwriting files; an entry inside a ZIP goes into the archive's own
                // folder.
                var zipPath = x.IsRootZipFile ? x.FilePath : x.SouceFilePath;
                var folder = Path.GetDirectoryName(zipPath);
                if (x.IsRootZipFile)
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, Path.Combine(folder, Path.GetFileNameWithoutExtension(zipPath)), true);
                }
                else
                {
                    ZipFolder.Extract(zipPath, x.FilePath, folder);
                }
            });
        }

        private void Delete()
        {
            // ZIP entries are left out, and nothing is deleted without a selection or unless the
            // user answers OK.
            var items = Selected().Where(x => !x.IsZip).ToList();
            if (items.Count == 0 || MessageBox.Show(AppManager.Instance.GetFileBrowseWindow(), MessageResource.msgDeleteComfirm,
                Properties.Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            foreach (var item in items)
            {
                try
                {
                    // ダウンロード中のファイルは消さない
                    if (item.IsDirectory)
                    {
                        // Folders are removed with their contents; the download check below
                        // applies only to files.
                        Directory.Delete(item.FilePath, true);
                    }
                    else if (!AppManager.Instance.CheckFileIsDownloading(item.FilePath))
                    {
                        File.Delete(item.FilePath);
                    }
                }
                catch (Exception e)
                {
                    CsCore.Logger.Instance.WriteErrorLog(e.ToString());
                }
            }
            // Reloads so deleted items disappear; items whose deletion failed stay and their
            // errors are only logged.
            Refresh();
        }
    }
}
