/*
 * Code-behind for two user controls: a file list that drives the eight-item context menu of its
 * rows and reports selection to its view model, and a search-engine control that only loads its
 * markup. FileListControl subscribes to the shared file-browser navigate-complete message when
 * constructed and removes that handler in its finalizer. On that message it waits on the UI
 * dispatcher and then moves keyboard focus to the row container of the selected item. Each
 * selection change replaces the view model's SelectedFileList with a new list of the selected
 * rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Prism.Mvvm;
using VALDADEX.ViewModels;
using Microsoft.Web.WebView2.Wpf;
using Prism.Events;
using System.IO;
using Path = System.IO.Path;
using VALDADEX.Event;
using VALDADEX.NativeApi;
using VALDADEX.Models;

namespace VALDADEX.Views
{
    /// <summary>
    /// FileListControlのロジック
    /// </summary>
    public partial class FileListControl : UserControl
    {
        public FileListControl()
        {

            // Markup is loaded before subscribing, so FileList is already assigned by the time any
            // navigate-complete message can reach the handler.
            InitializeComponent();

            // ファイルブラウザのNavigate完了通知を受信する              
            AppManager.Instance.Messaging.FileBrowserNavigateComplete.Subscribe(this.FileBrowserNavigateComplete);

        }

        /// <summary>
        /// Runs only when the garbage collector finalizes this control, not when it leaves the
        /// visual tree, so the handler stays registered until then.
        /// </summary>
        ~FileListControl()
        {

            // ファイルブラウザのNavigate完了通知のハンドラを削除する
            AppManager.Instance.Messaging.FileBrowserNavigateComplete.Unsubscribe(this.FileBrowserNavigateComplete);

        }

        // コンテキストメニュー
        private void ListViewItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            // The handler expects to be raised from a ListViewItem whose DataContext is a
            // FileDirectoryViewModel; the null-forgiving uses below depend on that.
            ListViewItem? listViewItem = sender as ListViewItem;

            // ディレクトリのViewModelを格納するための変数
            FileDirectoryViewModel? fileDirectoryViewModel = null;

            // This is the row that was right-clicked, not necessarily every selected row; its
            // IsZip flag alone decides the multi-select menu below.
            fileDirectoryViewModel = listViewItem!.DataContext as FileDirectoryViewModel;
            // The menu must hold at least eight MenuItem entries in a fixed order, because each
            // branch below switches them purely by index 0 to 7.
            ItemCollection itemCollection = listViewItem!.ContextMenu!.Items;

            // One or zero selected rows count as single selection, so the choice falls to the
            // clicked row's own flags.
            bool isMultiSelect = FileList.SelectedItems.Count > 1;

            // When the DataContext is some other type, no visibility is touched and the menu keeps
            // whatever state its last opening left.
            if (base.DataContext is FileListControlViewModel)
            {
                // Branch summary by visible indices: file-select mode shows only 0; multi-select
                // shows only 4 for a zip row, else 2, 3, 6 and 7; a directory shows only 4 if zip,
                // else all but 4; a root zip file shows all eight; another zip shows only 4; any
                // other file shows all but 4.
                var viewModel = base.DataContext as FileListControlViewModel;

                // ファイル選択モードの時は、背景部分のコンテキストメニューを出す
                if (viewModel!.IsFileSelectMode)
                {
                    (itemCollection[0] as MenuItem)!.Visibility = Visibility.Visible;

                    (itemCollection[1] as MenuItem)!.Visibility = Visibility.Collapsed;
                    (itemCollection[2] as MenuItem)!.Visibility = Visibility.Collapsed;
                    (itemCollection[3] as MenuItem)!.Visibility = Visibility.Collapsed;
                    (itemCollection[4] as MenuItem)!.Visibility = Visibility.Collapsed;
                    (itemCollection[5] as MenuItem)!.Visibility = Visibility.Collapsed;
                    (itemCollection[6] as MenuItem)!.Visibility = Visibility.Collapsed;
                    (itemCollection[7] as MenuItem)!.Visibility = Visibility.Collapsed;

                }
                else
                {

                    /***************************/
                    // 複数選択している場合の表示します。
                    /***************************/

                    if (isMultiSelect)
                    {

                        // ZIPファイルの場合
                        if (fileDirectoryViewModel!.IsZip)
                        {

                            (itemCollection[0] as MenuItem)!.Visibility = Visibility.Collapsed;

                            (itemCollection[1] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[2] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[3] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[4] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[5] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[6] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[7] as MenuItem)!.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            (itemCollection[0] as MenuItem)!.Visibility = Visibility.Collapsed;

                            (itemCollection[1] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[2] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[3] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[4] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[5] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[6] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[7] as MenuItem)!.Visibility = Visibility.Visible;

                        }

                    }
                    // ディレクトリまたはファイルの時は、右クリックメニューを表示します。
                    else if (fileDirectoryViewModel!.IsDirectory)
                    {

                        // IsDirectory is tested before IsRootZipFile, so a row with both flags set
                        // takes this directory branch rather than the all-visible root zip branch.
                        if (fileDirectoryViewModel!.IsZip)
                        {
                            (itemCollection[0] as MenuItem)!.Visibility = Visibility.Collapsed;

                            (itemCollection[1] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[2] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[3] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[4] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[5] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[6] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[7] as MenuItem)!.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            (itemCollection[0] as MenuItem)!.Visibility = Visibility.Visible;

                            (itemCollection[1] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[2] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[3] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[4] as MenuItem)!.Visibility = Visibility.Collapsed;
                            (itemCollection[5] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[6] as MenuItem)!.Visibility = Visibility.Visible;
                            (itemCollection[7] as MenuItem)!.Visibility = Visibility.Visible;

                        }

                    }
                    else if (fileDirectoryViewModel!.IsRootZipFile)
                    {


                        (itemCollection[0] as MenuItem)!.Visibility = Visibility.Visible;

                        (itemCollection[1] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[2] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[3] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[4] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[5] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[6] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[7] as MenuItem)!.Visibility = Visibility.Visible;

                    }
                    // Zipファイルの場合
                    else if (fileDirectoryViewModel!.IsZip)
                    {


                        (itemCollection[0] as MenuItem)!.Visibility = Visibility.Collapsed;

                        (itemCollection[1] as MenuItem)!.Visibility = Visibility.Collapsed;
                        (itemCollection[2] as MenuItem)!.Visibility = Visibility.Collapsed;
                        (itemCollection[3] as MenuItem)!.Visibility = Visibility.Collapsed;
                        (itemCollection[4] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[5] as MenuItem)!.Visibility = Visibility.Collapsed;
                        (itemCollection[6] as MenuItem)!.Visibility = Visibility.Collapsed;
                        (itemCollection[7] as MenuItem)!.Visibility = Visibility.Collapsed;

                    }
                    else
                    {

                        (itemCollection[0] as MenuItem)!.Visibility = Visibility.Visible;

                        (itemCollection[1] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[2] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[3] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[4] as MenuItem)!.Visibility = Visibility.Collapsed;
                        (itemCollection[5] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[6] as MenuItem)!.Visibility = Visibility.Visible;
                        (itemCollection[7] as MenuItem)!.Visibility = Visibility.Visible;

                    }
                }

            }

        }

        /// <summary>
        /// リストビューで選択が変更された時に呼び出されます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The type test keeps the handler from acting when the control is bound to an
            // unrelated view model.
            if (base.DataContext is FileListControlViewModel)
            {

                var viewModel = base.DataContext as FileListControlViewModel;

                if (viewModel != null)
                {
                    try
                    {

                        // Cast throws if any selected item is not a FileDirectoryViewModel; the
                        // empty catch then leaves SelectedFileList at its previous value. On
                        // success a fresh list is assigned each time, for example three selected
                        // rows give a three-element list and clearing the selection gives an empty
                        // one.
                        viewModel!.SelectedFileList =
                               this.FileList.SelectedItems.Cast<FileDirectoryViewModel>().ToList();

                    }
                    catch
                    {
                    }
                }

            }

        }

        /// <summary>
        /// WebView2でのファイルブラウザのNavigate完了時に呼び出されます。
        /// </summary>
        /// <param name="parameter"></param>
        private void FileBrowserNavigateComplete(object parameter)
        {

            // Any payload other than FileBrowserNavigateCompleteEventArgs is ignored, so no focus
            // change happens.
            if (parameter is FileBrowserNavigateCompleteEventArgs)
            {

                // Queues the work on the application dispatcher so FileList is touched on the UI
                // thread whichever thread raised the message. The async lambda is an Action, so
                // BeginInvoke's operation ends at the first await and the rest resumes later on
                // the dispatcher.
                Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                    {

                        // 500ms待機して、リストの追加が完了したらフォーカスを設定する
                        await Task.Delay(500);

                        // ContainerFromItem yields null when nothing is selected or the selected
                        // row's container has not been generated yet; ListViewItem derives from
                        // ListBoxItem, so the cast succeeds for real rows.
                        var item = this.FileList.ItemContainerGenerator.ContainerFromItem(this.FileList.SelectedItem) as ListBoxItem;

                        // Without a realized container the method ends quietly and focus stays
                        // where it was.
                        if (item != null)
                        {
                            item.Focus();
                        }

                    })
                );

            }

        }


    }

}



namespace VALDADEX.Views
{


    /// <summary>
    /// SearchEngineControlのロジック
    /// </summary>
    public partial class SearchEngineControl : UserControl
    {
        public SearchEngineControl()
        {

            // SearchEngineControl has no logic of its own; building its markup is all the
            // constructor does.
            InitializeComponent();

        }
    }

}
