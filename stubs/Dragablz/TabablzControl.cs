// Stand-in for Dragablz: a TabControl whose tabs close through a callback and can be torn off
// into a new window, only what VALDADEX uses. No reordering, docking or dropping onto a window.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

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

    /// <summary>
    /// A tab is clicked and dragged through its PART_Thumb: a press selects it, and dragging it out
    /// of the tab strip tears it off into a new window.
    /// </summary>
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    public class DragablzItem : TabItem
    {
        private Thumb thumb;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (thumb != null)
            {
                thumb.DragStarted -= Thumb_DragStarted;
                thumb.DragDelta -= Thumb_DragDelta;
            }
            thumb = GetTemplateChild("PART_Thumb") as Thumb;
            if (thumb != null)
            {
                thumb.DragStarted += Thumb_DragStarted;
                thumb.DragDelta += Thumb_DragDelta;
            }
        }

        // The thumb takes the left press, so TabItem's own selection on click never runs.
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e) => IsSelected = true;

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var strip = VisualTreeHelper.GetParent(this) as UIElement;
            var owner = ItemsControl.ItemsControlFromItemContainer(this) as TabablzControl;
            if (strip == null || owner == null)
            {
                return;
            }
            var bounds = new Rect(strip.RenderSize);
            bounds.Inflate(SystemParameters.MinimumHorizontalDragDistance, SystemParameters.MinimumVerticalDragDistance);
            if (!bounds.Contains(Mouse.GetPosition(strip)))
            {
                // Ending the drag here leaves the torn-off tab in a new window that stays put at
                // the pointer. In Dragablz, the new window keeps following the mouse until the
                // button is released.
                thumb.CancelDrag();
                owner.TearOff(owner.ItemContainerGenerator.ItemFromContainer(this));
            }
        }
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
                // Lets go of the item's content, so a torn-off tab's content can show in its new window.
                presenter.Content = null;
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
            ItemList.Remove(item);
            OnEmptied(window);
        }

        /// <summary>
        /// Moves the item into a new window from the InterTabClient, placed at the pointer.
        /// </summary>
        internal void TearOff(object item)
        {
            var client = InterTabController?.InterTabClient;
            var window = Window.GetWindow(this);
            var source = PresentationSource.FromVisual(this);
            if (client == null || window == null || source?.CompositionTarget == null)
            {
                return;
            }
            var pointer = source.CompositionTarget.TransformFromDevice.Transform(PointToScreen(Mouse.GetPosition(this)));
            ItemList.Remove(item);
            var host = client.GetNewHost(client, InterTabController.Partition, this);
            host.TabablzControl.ItemList.Add(item);
            host.TabablzControl.SetCurrentValue(SelectedItemProperty, item);
            host.Container.WindowStartupLocation = WindowStartupLocation.Manual;
            host.Container.Left = pointer.X;
            host.Container.Top = pointer.Y;
            // The emptied window closes once the new one has loaded, so the program never finds
            // itself with no window.
            host.Container.Loaded += (s, e) => OnEmptied(window);
            host.Container.Show();
        }

        /// <summary>The bound list when there is one, else the control's own items.</summary>
        private IList ItemList => ItemsSource as IList ?? Items;

        private void OnEmptied(Window window)
        {
            if (Items.Count == 0 && window != null
                && InterTabController?.InterTabClient?.TabEmptiedHandler(this, window) == TabEmptiedResponse.CloseWindowOrLayoutBranch)
            {
                window.Close();
            }
        }
    }
}
