/*
 * Drives a file browser window over the download directory and the contents of zip files in it.
 * Each move is a Prism navigation of "ContentRegion" to "FileListControl", carrying the path,
 * owner window id, zip flags and selection mode as parameters. AppManager messaging ties the parts
 * together: the list view publishes navigation-complete and selection events, which update
 * CurrentPath, back/forward state and the OK button. Opening a directory or file is routed through
 * the OpenFileOrDirectory message, which this class also handles itself. Paths are shown relative
 * to the parent of the download directory with "/" separators, so the root shows as the download
 * folder's own name. Dispose must be called to remove the message subscriptions.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using VALDADEX.Event;
using VALDADEX.Resources;
using VALDADEX.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace VALDADEX.ViewModels
{
    public class FileBrowseWindowViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Set by FileBrowserNavigateComplete and used for journal and region access; null before
        /// the first navigation completes and after Dispose.
        /// </summary>
        NavigationContext Context;

        /// <summary>
        /// Whether the current list shows a zip file or entries inside one, as reported by the last
        /// completed navigation.
        /// </summary>
        private bool InZip;

        string DownloadRoot = "";
        /// <summary>
        /// Base against which every path is shown and rebuilt; CurrentPath is relative to it.
        /// </summary>
        string DownloadRootParent = "";

        /// <summary>
        /// Path of the zip being browsed, relative to DownloadRootParent with "/" separators, e.g.
        /// "Downloads/a.zip".
        /// </summary>
        string CurrentZipPath = "";

        /// <summary>
        /// Relative path with "/" separators, e.g. "Downloads/sub" or "Downloads/a.zip/x" inside a
        /// zip.
        /// </summary>
        private string _currentPath = "";
        /// <summary>
        /// 現在参照しているディレクトリのパス
        /// </summary>
        public string CurrentPath
        {
            get { return _currentPath; }
            set { SetProperty(ref _currentPath, value); }
        }

        private bool _canGoBack;
        /// <summary>
        /// 戻り有効
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return _canGoBack;
            }
            set
            {
                SetProperty(ref _canGoBack, value);
            }
        }

        private bool _canGoForword;
        /// <summary>
        /// 進む有効
        /// </summary>
        public bool CanGoForword
        {
            get
            {
                return _canGoForword;
            }
            set
            {
                SetProperty(ref _canGoForword, value);
            }
        }

        private bool _canGoParentDirectory;
        public bool CanGoParentDirectory
        {
            get
            {
                return _canGoParentDirectory;
            }
            set
            {
                SetProperty(ref _canGoParentDirectory, value);
            }
        }

        /// <summary>
        /// region manager
        /// </summary>
        public IRegionManager MyRegionManager { get; set; }

        private bool _isFileSelectMode;
        /// <summary>
        /// ファイル選択モード
        /// </summary>
        public bool IsFileSelectMode
        {
            get
            {
                return _isFileSelectMode;
            }
            set
            {
                SetProperty(ref _isFileSelectMode, value);
            }
        }

        public string OwnerWindowUid { get; set; }

        private bool _okButtonEnabled;
        public bool OkButtonEnabled
        {
            get
            {
                return _okButtonEnabled;
            }
            set
            {
                SetProperty(ref _okButtonEnabled, value);
            }
        }

        private string _okButtonContent = "OK";
        public string OkButtonContent
        {
            get
            {
                return _okButtonContent;
            }
            set
            {
                SetProperty(ref _okButtonContent, value);
            }
        }

        public bool IsMultiSelect { get; set; } = true;

        public List<FileDirectoryViewModel> SelectedFileList { get; set; }
        /// <summary>
        /// 親ディレクトリに移動する
        /// </summary>
        public ICommand GoParentDirectoryCommand { get; set; }
        /// <summary>
        /// 戻る
        /// </summary>
        public ICommand GoBackCommand { get; set; }
        /// <summary>
        /// 進む
        /// </summary>
        public ICommand GoForwordCommand { get; set; }
        /// <summary>
        /// 開く
        /// </summary>
        public ICommand OpenCommand { get; set; }
        /// <summary>
        /// キャンセルする
        /// </summary>
        public ICommand CancelCommand { get; set; }

        public FileBrowseWindowViewModel()
        {
            DownloadRoot = GrobalSettingInfo.GetInstance().DownloadDir;
            CurrentPath = Path.GetFileName(DownloadRoot);
            DirectoryInfo di = new DirectoryInfo(DownloadRoot);
            // DownloadRootParent must be set before any navigation, as every path parameter is
            // built by combining with it.
            DownloadRootParent = di.Parent.FullName;
            GoParentDirectoryCommand = new DelegateCommand(this.GoParentDirectory);
            GoBackCommand = new DelegateCommand(this.GoBack);
            GoForwordCommand = new DelegateCommand(this.GoForword);
            OpenCommand = new DelegateCommand(this.Open);
            CancelCommand = new DelegateCommand(this.Cancel);
            // These subscriptions hold references to this instance until Dispose removes them.
            AppManager.Instance.Messaging.OpenFileOrDirectory.Subscribe(OpenFileOrDirectory);
            AppManager.Instance.Messaging.FileBrowserNavigateComplete.Subscribe(FileBrowserNavigateComplete);
            AppManager.Instance.Messaging.DownloadFileSelected.Subscribe(DownloadFileSelected);
        }

        public void Dispose()
        {
            Context = null;
            AppManager.Instance.Messaging.OpenFileOrDirectory.Unsubscribe(OpenFileOrDirectory);
            AppManager.Instance.Messaging.FileBrowserNavigateComplete.Unsubscribe(FileBrowserNavigateComplete);
            AppManager.Instance.Messaging.DownloadFileSelected.Unsubscribe(DownloadFileSelected);
        }

        /// <summary>
        /// Builds the parent of CurrentPath and navigates there, choosing between a step inside a
        /// zip and a step in the file system.
        /// </summary>
        public void GoParentDirectory()
        {
            // At the download root there is no parent to go to; compared without case.
            if (string.Compare(Path.GetFileName(GrobalSettingInfo.GetInstance().DownloadDir) , CurrentPath ,true) == 0)
            {
                return;
            }

            // Inside a zip but not at the zip itself; at the zip itself the file-system branch is
            // taken, which leaves the zip for its containing folder.
            if (InZip == true && string.Compare(Path.GetExtension(this.CurrentPath), ".zip" , true) != 0)
            {
                // Strips the zip prefix to get the entry path, e.g. "Downloads/a.zip/x/y" gives
                // ["x", "y"].
                string[] paths = CurrentPath.Replace(CurrentZipPath + "/" , "").Split("/");

                // One level deep: the parent is the zip root, so the zip file itself is navigated
                // to with an empty source zip.
                if (paths.Length == 1)
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("path", Path.Combine(DownloadRootParent,CurrentZipPath));
                    param.Add("Uid", this.OwnerWindowUid);
                    param.Add("InZip", true);
                    param.Add("sourceZip", "");
                    param.Add("InSelMode", IsFileSelectMode);
                    param.Add("IsMulti", IsMultiSelect);
                    MyRegionManager.RequestNavigate("ContentRegion", "FileListControl", param);
                }
                else if (paths.Length > 1)
                {
                    NavigationParameters param = new NavigationParameters();
                    // Deeper levels drop the last segment and keep the trailing slash, e.g. ["x",
                    // "y"] becomes "x/", with the full zip path passed as sourceZip.
                    param.Add("path", string.Join("/",paths,0, paths.Length-1) + "/");
                    param.Add("Uid", this.OwnerWindowUid);
                    param.Add("InZip", true);
                    param.Add("InSelMode", IsFileSelectMode);
                    param.Add("IsMulti", IsMultiSelect);
                    param.Add("sourceZip", Path.Combine(DownloadRootParent, CurrentZipPath));
                    MyRegionManager.RequestNavigate("ContentRegion", "FileListControl", param);
                }
            }
            else
            {
                string path = Path.Combine(DownloadRootParent , this.CurrentPath);
                string parentPath = "";
                
                // The current path can name a folder or, for a zip root, a file; both cases yield
                // the containing folder.
                if(File.GetAttributes(path).HasFlag(FileAttributes.Directory))
                {
                    DirectoryInfo di = new DirectoryInfo(path);
                    parentPath = di.Parent.FullName;
                }
                else
                {
                    FileInfo fi = new FileInfo(path);
                    parentPath = fi.DirectoryName;
                }
                
                NavigationParameters param = new NavigationParameters();
                param.Add("path",parentPath);
                param.Add("Uid", this.OwnerWindowUid);
                param.Add("InZip", false);
                param.Add("InSelMode", IsFileSelectMode);
                param.Add("IsMulti", IsMultiSelect);
                param.Add("sourceZip", "");
                MyRegionManager.RequestNavigate("ContentRegion", "FileListControl", param);
            }
        }

        /// <summary>
        /// Each part of the navigation chain may be missing, so the journal is only used when all
        /// are present and can go back.
        /// </summary>
        public void GoBack()
        {
            if (Context != null)
            {
                if (Context.NavigationService != null)
                {
                    if (Context.NavigationService.Journal != null)
                    {
                        if (Context.NavigationService.Journal.CanGoBack == true)
                        {
                            Context.NavigationService.Journal.GoBack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same guard chain as GoBack, for the forward direction.
        /// </summary>
        public void GoForword()
        {
            if (Context != null)
            {
                if (Context.NavigationService != null)
                {
                    if (Context.NavigationService.Journal != null)
                    {
                        if (Context.NavigationService.Journal.CanGoForward == true)
                        {
                            Context.NavigationService.Journal.GoForward();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the selection of the first view in the region. A directory is opened by
        /// publishing OpenFileOrDirectory, which OpenFileOrDirectory below turns into a navigation.
        /// A file completes the window with the list's whole SelectedFileList.
        /// </summary>
        public void Open()
        {
            try
            {
                FileListControl target = Context.NavigationService.Region.Views.First() as FileListControl;
                if (target != null)
                {
                    var model = target.DataContext as FileListControlViewModel;
                    if (model != null)
                    {
                        if (model.SelectedFile != null)
                        {
                            if (model.SelectedFile.IsDirectory == true)
                            {
                                OpenFileOrDirectoryEventArgs args = new OpenFileOrDirectoryEventArgs();
                                args.Uid = this.OwnerWindowUid;
                                args.FileName = model.SelectedFile.FileName;
                                args.Path = model.SelectedFile.FilePath;
                                args.IsRootZipFile = model.SelectedFile.IsRootZipFile;
                                args.IsZip = model.SelectedFile.IsZip;
                                args.IsDirectory = model.SelectedFile.IsDirectory;
                                args.SourceZipPath = model.SelectedFile.SouceFilePath;
                                AppManager.Instance.Messaging.OpenFileOrDirectory.Publish(args);
                            }
                            else
                            {
                                FileSelectEventArgs args = new FileSelectEventArgs();
                                args.FileList = model.SelectedFileList;
                                args.WindowResult = true;
                                AppManager.Instance.Messaging.FileSelected.Publish(args);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CsCore.Logger.Instance.WriteErrorLog(ex.Message);
                CsCore.Logger.Instance.WriteErrorLog(ex.StackTrace);
            }
        }


        /// <summary>
        /// Completes the window with a negative result and no file list.
        /// </summary>
        public void Cancel()
        {
            FileSelectEventArgs args = new FileSelectEventArgs();
            args.WindowResult = false;
            AppManager.Instance.Messaging.FileSelected.Publish(args);
        }

        /// <summary>
        /// Opens the initial listing: the download root when initPath is empty, otherwise initPath,
        /// treated as a zip when its extension is ".zip" in any case. Does nothing until
        /// MyRegionManager is set.
        /// </summary>
        public void Navigate(bool isSelMode, string initPath)
        {
            IsFileSelectMode = isSelMode;

            if (MyRegionManager != null)
            {
                string path = Path.Combine(DownloadRootParent, this.CurrentPath);
                bool inZip = false;
                if (string.IsNullOrEmpty(initPath) == false)
                {
                    // The current path is converted to backslashes and compared with initPath
                    // case-sensitively; a match skips re-navigating to the same place.
                    if (string.Compare(path.Replace("/","\\"),initPath) == 0)
                    {
                        return;
                    }

                    path = initPath;
                    string extension = Path.GetExtension(initPath);
                    if (string.IsNullOrEmpty(extension) == false)
                    {
                        if (string.Compare(extension, ".zip" , true) == 0)
                        {
                            inZip = true;
                        }
                    }
                }
                NavigationParameters param = new NavigationParameters();
                param.Add("path", path);
                param.Add("Uid", this.OwnerWindowUid);
                param.Add("InZip", inZip);
                param.Add("sourceZip", "");
                param.Add("InSelMode", IsFileSelectMode);
                param.Add("IsMulti", IsMultiSelect);
                MyRegionManager.RequestNavigate("ContentRegion", "FileListControl", param);
            }
        }

        /// <summary>
        /// Handles open requests published by Open or by the list view.
        /// </summary>
        private void OpenFileOrDirectory(object parameter)
        {
            var args = parameter as OpenFileOrDirectoryEventArgs;
            if (args == null)
            {
                return;
            }
            // A plain file is opened with OpenLocalFile only in browse mode; in select mode
            // nothing happens here and selection goes through Open.
            if (args.IsDirectory == false && args.IsRootZipFile == false)
            {  
                if (IsFileSelectMode == false)
                {
                    OpenLocalFileEventArgs ev = new OpenLocalFileEventArgs();
                    ev.FileName = args.FileName;
                    ev.Path = args.Path;
                    ev.Uid = this.OwnerWindowUid;
                    AppManager.Instance.Messaging.OpenLocalFile.Publish(ev);
                }
            }
            else
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("path", args.Path);
                param.Add("Uid", OwnerWindowUid);
                // Entries inside a zip and the zip root are both listed in zip mode.
                param.Add("InZip", args.IsZip || args.IsRootZipFile);
                param.Add("InSelMode", IsFileSelectMode);
                param.Add("IsMulti", IsMultiSelect);
                param.Add("sourceZip", args.SourceZipPath);
                MyRegionManager.RequestNavigate("ContentRegion", "FileListControl", param);
            }
        }

        /// <summary>
        /// Syncs this window's state with the list view after each navigation completes.
        /// </summary>
        private void FileBrowserNavigateComplete(object parameter)
        {
            var args = parameter as FileBrowserNavigateCompleteEventArgs;
            if (args == null)
            {
                return;
            }

            // Stored so GoBack, GoForword and Open can reach the journal and region.
            this.Context = args.Context;
            this.CanGoBack = this.Context.NavigationService.Journal.CanGoBack;
            this.CanGoForword = this.Context.NavigationService.Journal.CanGoForward;

            this.InZip = args.InZip;

            // The zip file itself: its path is made relative and switched to "/", e.g. args.Path
            // "D:\\Data\\Downloads\\a.zip" with parent "D:\\Data" gives "Downloads/a.zip".
            if (string.Compare(Path.GetExtension(args.Path), ".zip" ,true)  == 0)
            {
                CurrentZipPath = args.Path.Replace(DownloadRootParent + "\\", "");
                CurrentZipPath = CurrentZipPath.Replace("\\" , "/");
                this.CurrentPath = CurrentZipPath;
            }
            else if (InZip == false)
            {
                this.CurrentPath = args.Path.Replace(DownloadRootParent + "\\", "");
            }
            else
            {
                // Inside a zip args.Path is an entry path such as "x/y/"; it is appended to the
                // zip path and the trailing slash is trimmed, e.g. "Downloads/a.zip/x/y".
                this.CurrentPath = Path.Combine(CurrentZipPath, args.Path);
                if (this.CurrentPath.EndsWith("/"))
                {
                    this.CurrentPath = this.CurrentPath.Substring(0, this.CurrentPath.Length -1);
                }
            }
            // Only the download root disables the parent button; the root name has no separators,
            // so comparing before the slash conversion still matches.
            this.CanGoParentDirectory = string.Compare(Path.GetFileName(DownloadRoot), this.CurrentPath, true) != 0;

            // Normalizes to "/" for display and for the prefix replacement in GoParentDirectory.
            this.CurrentPath = this.CurrentPath.Replace("\\", "/");
        }

        /// <summary>
        /// Enables OK only while something is selected, and labels it with the localized "open"
        /// text for a directory.
        /// </summary>
        private void DownloadFileSelected(object parameter)
        {
            var args = parameter as DownloadFileSelectEventArgs;
            if (args == null)
            {
                return;
            }

            OkButtonEnabled = args.SelectedFile != null;
            if (args.SelectedFile != null && args.SelectedFile.IsDirectory == true)
            {
                OkButtonContent = ItemResource.Open;
            }
            else
            {
                OkButtonContent = "OK";
            }
        }

        /// <summary>
        /// Keyboard shortcuts apply only in file select mode: Enter acts as OK and Escape as
        /// Cancel.
        /// </summary>
        public void KeyDown(object sender, KeyEventArgs e)
        {
            if (IsFileSelectMode)
            {
                if (e.Key == Key.Enter)
                {
                    Open();
                }
                else if (e.Key == Key.Escape)
                {
                    Cancel();
                }
            }
        }
    }
}
