// Stand-in for Dragablz: a TabControl whose tabs close through a callback, only what 003_VALDADEX
// uses. No dragging or tearing tabs out.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Dragablz
{
    public delegate void ItemActionCallback(ItemActionCallbackArgs<TabablzControl> args);

    public enum TabEmptiedResponse
    {
        CloseWindowOrLayoutBranch,
        DoNothing,
    }

    public interface INewTabHost<out TElement> where TElement : UIElement
    {
        TElement Container { get; }

        TabablzControl TabablzControl { get; }
    }

    public class NewTabHost<TElement> : INewTabHost<TElement> where TElement : UIElement
    {
        public NewTabHost(TElement container, TabablzControl tabablzControl)
        {
            Container = container;
            TabablzControl = tabablzControl;
        }

        public TElement Container { get; }
        public TabablzControl TabablzControl { get; }
    }

    public interface IInterTabClient
    {
        INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source);

        TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window);
    }

    public class InterTabController : FrameworkElement
    {
        public static readonly DependencyProperty InterTabClientProperty = DependencyProperty.Register(
            nameof(InterTabClient), typeof(IInterTabClient), typeof(InterTabController));

        public static readonly DependencyProperty PartitionProperty = DependencyProperty.Register(
            nameof(Partition), typeof(object), typeof(InterTabController));

        public IInterTabClient InterTabClient
        {
            get => (IInterTabClient)GetValue(InterTabClientProperty);
            set => SetValue(InterTabClientProperty, value);
        }

        public object Partition
        {
            get => GetValue(PartitionProperty);
            set => SetValue(PartitionProperty, value);
        }
    }

    public class ItemActionCallbackArgs<TOwner> where TOwner : FrameworkElement
    {
        public ItemActionCallbackArgs(Window window, TOwner owner, DragablzItem dragablzItem)
        {
            Window = window;
            Owner = owner;
            DragablzItem = dragablzItem;
        }

        public Window Window { get; }
        public TOwner Owner { get; }
        public DragablzItem DragablzItem { get; }
        public bool IsCancelled { get; private set; }

        public void Cancel() => IsCancelled = true;
    }

    public class DragablzItem : TabItem
    {
    }

    /// <summary>
    /// Keeps every tab's content alive in PART_ItemsHolder and shows only the selected one.
    /// </summary>
    [TemplatePart(Name = "PART_ItemsHolder", Type = typeof(Panel))]
    public class TabablzControl : TabControl
    {
        public static readonly DependencyProperty ClosingItemCallbackProperty = DependencyProperty.Register(
            nameof(ClosingItemCallback), typeof(ItemActionCallback), typeof(TabablzControl));

        public static readonly DependencyProperty InterTabControllerProperty = DependencyProperty.Register(
            nameof(InterTabController), typeof(InterTabController), typeof(TabablzControl), new PropertyMetadata(null, (d, e) =>
            {
                // The controller's bindings resolve against the tab control's DataContext.
                (e.NewValue as InterTabController)?.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = d });
            }));

        private static readonly List<WeakReference<TabablzControl>> Instances = new List<WeakReference<TabablzControl>>();

        private Panel itemsHolder;

        static TabablzControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabablzControl), new FrameworkPropertyMetadata(typeof(TabablzControl)));
        }

        public TabablzControl()
        {
            lock (Instances)
            {
                Instances.RemoveAll(x => !x.TryGetTarget(out _));
                Instances.Add(new WeakReference<TabablzControl>(this));
            }
        }

        public ItemActionCallback ClosingItemCallback
        {
            get => (ItemActionCallback)GetValue(ClosingItemCallbackProperty);
            set => SetValue(ClosingItemCallbackProperty, value);
        }

        public InterTabController InterTabController
        {
            get => (InterTabController)GetValue(InterTabControllerProperty);
            set => SetValue(InterTabControllerProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new DragablzItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DragablzItem;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            itemsHolder = GetTemplateChild("PART_ItemsHolder") as Panel;
            UpdateItemsHolder();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateItemsHolder();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateItemsHolder();
        }

        private void UpdateItemsHolder()
        {
            if (itemsHolder == null)
            {
                return;
            }
            var presenters = itemsHolder.Children.OfType<ContentPresenter>().ToList();
            foreach (var presenter in presenters.Where(p => !Items.Contains(p.Content)))
            {
                itemsHolder.Children.Remove(presenter);
            }
            foreach (var item in Items.Cast<object>().Where(i => presenters.All(p => p.Content != i)))
            {
                itemsHolder.Children.Add(new ContentPresenter { Content = item, ContentTemplate = ContentTemplate });
            }
            foreach (ContentPresenter presenter in itemsHolder.Children)
            {
                presenter.Visibility = presenter.Content == SelectedItem ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>The tab containers in the order they stand.</summary>
        public IEnumerable<DragablzItem> GetOrderedHeaders()
        {
            return Items.Cast<object>().Select(item => ItemContainerGenerator.ContainerFromItem(item)).OfType<DragablzItem>().ToList();
        }

        /// <summary>
        /// Closes the tab of the item in whichever control holds it, unless ClosingItemCallback
        /// cancels; the window closes with its last tab.
        /// </summary>
        public static void CloseItem(object item)
        {
            TabablzControl owner = null;
            lock (Instances)
            {
                owner = Instances.Select(x => x.TryGetTarget(out var c) ? c : null).FirstOrDefault(c => c != null && c.Items.Contains(item));
            }
            owner?.Close(item);
        }

        private void Close(object item)
        {
            var window = Window.GetWindow(this);
            var args = new ItemActionCallbackArgs<TabablzControl>(window, this, ItemContainerGenerator.ContainerFromItem(item) as DragablzItem);
            ClosingItemCallback?.Invoke(args);
            if (args.IsCancelled)
            {
                return;
            }
            if (ItemsSource is IList list)
            {
                list.Remove(item);
            }
            else
            {
                Items.Remove(item);
            }
            if (Items.Count == 0 && window != null
                && InterTabController?.InterTabClient?.TabEmptiedHandler(this, window) == TabEmptiedResponse.CloseWindowOrLayoutBranch)
            {
                window.Close();
            }
        }
    }
}
