/*
 * ListView that sorts its default collection view when a GridView column header carrying a SortKey
 * is clicked. Clicking the same column again flips between ascending and descending, and a new
 * column starts ascending. A leading IsDirectory sort keeps folders above files in either
 * direction.
 */
using System.ComponentModel;
using System.Windows.Data;
using VALDADEX.ViewModels;

namespace VALDADEX.Views
{
    /// <summary>
    /// 列見出しのクリックで並べ替える ListView。列の SortKey（添付プロパティ）が並べ替えるプロパティ名。
    /// </summary>
    public class CustomListView : ListView
    {
        public static readonly DependencyProperty SortKeyProperty = DependencyProperty.RegisterAttached(
            "SortKey", typeof(SortKey?), typeof(CustomListView));

        public static SortKey? GetSortKey(DependencyObject obj) => (SortKey?)obj.GetValue(SortKeyProperty);

        public static void SetSortKey(DependencyObject obj, SortKey? value) => obj.SetValue(SortKeyProperty, value);

        public SortCondition SortCondition { get; } = new SortCondition();

        public CustomListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on headers without a SortKey, such as the padding header with no column, are
            // ignored.
            if ((e.OriginalSource as GridViewColumnHeader)?.Column?.GetValue(SortKeyProperty) is not SortKey key)
            {
                return;
            }
            // The enum member name is used as the property path, so each SortKey name must match a
            // property of the items.
            var name = key.ToString();
            SortCondition.Direction = SortCondition.PropertyName == name && SortCondition.Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortCondition.PropertyName = name;

            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            // DeferRefresh re-sorts once after both descriptions are set, not after each change.
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Clear();
                // フォルダーは常に先
                view.SortDescriptions.Add(new SortDescription(nameof(FileDirectoryViewModel.IsDirectory), ListSortDirection.Descending));
                view.SortDescriptions.Add(new SortDescription(name, SortCondition.Direction));
            }
        }
    }
}
