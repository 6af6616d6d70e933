/*
 * Bindable state of one tab in the drag-and-drop tab strip. Every setter goes through SetProperty,
 * so the bound header, icon, loading indicator and close button refresh only when a value actually
 * changes.
 */
using Prism.Mvvm;

namespace VALDADEX
{
    /// <summary>
    /// タブ1つ。Content はタブの中身（AppContainerBase）、uid はその Uid。
    /// </summary>
    public class DragTabHeaderedItemViewModel : BindableBase
    {
        private object _header;
        private object _content;
        private bool _isSelected;
        private ImageSource _headerIcon;
        private string _uid;
        private bool _isLoading;
        /// <summary>
        /// The close button starts shown; every other flag starts false.
        /// </summary>
        private bool _isCloseVisible = true;
        private bool _isMinimize;

        public object Header { get => _header; set => SetProperty(ref _header, value); }
        public object Content { get => _content; set => SetProperty(ref _content, value); }
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        public ImageSource HeaderIcon { get => _headerIcon; set => SetProperty(ref _headerIcon, value); }
        /// <summary>
        /// Bindings use this lower-case name as written.
        /// </summary>
        public string uid { get => _uid; set => SetProperty(ref _uid, value); }
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }
        public bool IsCloseVisible { get => _isCloseVisible; set => SetProperty(ref _isCloseVisible, value); }
        public bool IsMinimize { get => _isMinimize; set => SetProperty(ref _isMinimize, value); }
    }
}
