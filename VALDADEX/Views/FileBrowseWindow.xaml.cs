/*
 * Shows a file browsing window. Each instance gets a new region manager made from the
 * application's one. Constructor arguments are only stored in fields and properties, and reach the
 * view model when Window_Loaded runs; that handler also starts navigation. The window draws its
 * own title bar, with handlers to minimize, restore, maximize, close and drag it. Key presses go
 * on to the view model. The path box's copy entries are enabled only while text is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VALDADEX.Views
{
    public partial class FileBrowseWindow : Window
    {
        public string InitFilePath { get; set; } = "";
        /// <summary>
        /// Multi-select is on unless the caller turns it off before the window loads.
        /// </summary>
        public bool IsMultiSelect { get; set; } = true;

        private bool IsFileSelectMode = false;

        public FileBrowseWindow(bool isFileSelectMode = false)
        {
            // Set before InitializeComponent so that region elements created while the XAML loads
            // can find this window's own manager.
            Prism.Regions.RegionManager.SetRegionManager(this, AppManager.Instance.AppRegionManager.CreateRegionManager());

            InitializeComponent();
            IsFileSelectMode = isFileSelectMode;
        }

        /// <summary>
        /// Works like the other constructor, but also stores the starting path that Window_Loaded
        /// passes to Navigate.
        /// </summary>
        public FileBrowseWindow(bool isFileSelectMode, string initPath)
        {
            Prism.Regions.RegionManager.SetRegionManager(this, AppManager.Instance.AppRegionManager.CreateRegionManager());

            InitializeComponent();
            IsFileSelectMode = isFileSelectMode;
            InitFilePath = initPath;
        }
        #region 긍맏겼

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Double-clicking the title toggles between normal and maximized; a minimized window is
        /// left as it is.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        /// <summary>
        /// Pressing on the grid drags the whole window, standing in for the missing system title
        /// bar.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is filled here, after load, because auto-wiring sets DataContext only
            // once the XAML is read; this reads Owner, so the window needs an owner set before
            // Show.
            (DataContext as ViewModels.FileBrowseWindowViewModel).MyRegionManager = Prism.Regions.RegionManager.GetRegionManager(this);

            (DataContext as ViewModels.FileBrowseWindowViewModel).OwnerWindowUid = Owner.Uid;
            (DataContext as ViewModels.FileBrowseWindowViewModel).IsMultiSelect = IsMultiSelect;
            (DataContext as ViewModels.FileBrowseWindowViewModel).Navigate(IsFileSelectMode, InitFilePath);
        }

        /// <summary>
        /// The null-conditional call skips forwarding when DataContext is not a
        /// FileBrowseWindowViewModel.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as ViewModels.FileBrowseWindowViewModel)?.KeyDown(sender, e);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // With no selected text, both the menu item and its matching copy element are
            // disabled, so an empty copy is never offered.
            if (txtPath.SelectedText == "")
            {
                miCopy.IsEnabled = false;
                tbCopy.IsEnabled = false;
            }
            else
            {
                miCopy.IsEnabled = true;
                tbCopy.IsEnabled = true;
            }
        }
    }
}
