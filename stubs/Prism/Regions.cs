// Stand-in for Prism.Wpf's regions: a ContentControl region with view navigation and a journal,
// only what VALDADEX uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager CreateRegionManager();

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationParameters : Dictionary<string, object>
    {
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, string source, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Source = source;
            Parameters = parameters;
        }

        public IRegionNavigationService NavigationService { get; }
        public string Source { get; }
        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// Only Views is offered in this stub; Prism's IRegion also has ActiveViews, Add, Remove,
    /// Activate, Deactivate and more.
    /// </summary>
    public interface IRegion
    {
        /// <summary>The views of the region, the active one first.</summary>
        IEnumerable<object> Views { get; }
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; }

        IRegionNavigationJournal Journal { get; }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        bool CanGoForward { get; }

        void GoBack();

        void GoForward();
    }

    /// <summary>
    /// Regions are ContentControls named with RegionName; each belongs to the nearest element up
    /// its tree that carries a RegionManager.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        /// <summary>
        /// In this stub, only a ContentControl becomes a region host, and the host is found by a
        /// scan of this static list at each navigation. Prism also adapts ItemsControl and
        /// Selector, and it builds the region when the element loads.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, (d, e) =>
            {
                if (d is ContentControl host)
                {
                    lock (Hosts)
                    {
                        Hosts.Add(new WeakReference<ContentControl>(host));
                    }
                }
            }));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        private static readonly List<WeakReference<ContentControl>> Hosts = new List<WeakReference<ContentControl>>();

        private readonly Dictionary<ContentControl, RegionNavigation> regions = new Dictionary<ContentControl, RegionNavigation>();

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject obj) => (IRegionManager)obj.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject obj, IRegionManager value) => obj.SetValue(RegionManagerProperty, value);

        public IRegionManager CreateRegionManager() => new RegionManager();

        /// <summary>Does nothing when no region of that name belongs to this manager.</summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            var host = FindHost(regionName);
            if (host == null)
            {
                return;
            }
            if (!regions.TryGetValue(host, out var region))
            {
                regions[host] = region = new RegionNavigation(host);
            }
            region.Navigate(source, navigationParameters ?? new NavigationParameters(), true);
        }

        private ContentControl FindHost(string regionName)
        {
            lock (Hosts)
            {
                Hosts.RemoveAll(x => !x.TryGetTarget(out _));
                foreach (var reference in Hosts)
                {
                    if (reference.TryGetTarget(out var host) && GetRegionName(host) == regionName && OwnerOf(host) == this)
                    {
                        return host;
                    }
                }
            }
            return null;
        }

        private static IRegionManager OwnerOf(DependencyObject element)
        {
            for (var current = element; current != null;
                current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null))
            {
                var manager = GetRegionManager(current);
                if (manager != null)
                {
                    return manager;
                }
            }
            return null;
        }

        private sealed class RegionNavigation : IRegion, IRegionNavigationService, IRegionNavigationJournal
        {
            private readonly ContentControl host;
            private readonly List<object> views = new List<object>();
            private readonly Stack<(string Source, NavigationParameters Parameters)> back = new();
            private readonly Stack<(string Source, NavigationParameters Parameters)> forward = new();
            private (string Source, NavigationParameters Parameters)? current;

            public RegionNavigation(ContentControl host)
            {
                this.host = host;
            }

            public IEnumerable<object> Views => views.OrderBy(x => x == host.Content ? 0 : 1).ToList();
            public IRegion Region => this;
            public IRegionNavigationJournal Journal => this;
            public bool CanGoBack => back.Count > 0;
            public bool CanGoForward => forward.Count > 0;

            public void GoBack()
            {
                if (CanGoBack)
                {
                    forward.Push(current.Value);
                    current = back.Pop();
                    Navigate(current.Value.Source, current.Value.Parameters, false);
                }
            }

            public void GoForward()
            {
                if (CanGoForward)
                {
                    back.Push(current.Value);
                    current = forward.Pop();
                    Navigate(current.Value.Source, current.Value.Parameters, false);
                }
            }

            /// <summary>
            /// OnNavigatedFrom on the active view, then the target view (an existing one that accepts
            /// the navigation, else a new one) becomes the content, the journal records the step,
            /// and OnNavigatedTo runs.
            /// </summary>
            public void Navigate(string source, NavigationParameters parameters, bool record)
            {
                var context = new NavigationContext(this, source, parameters);
                var active = host.Content;
                if (active != null)
                {
                    Aware(active)?.OnNavigatedFrom(context);
                }
                // A view that implements neither interface is always reused if its type name
                // matches. With Aware, only the view or else its DataContext is asked.
                var view = views.FirstOrDefault(x => x.GetType().Name == source && Aware(x)?.IsNavigationTarget(context) != false);
                if (view == null)
                {
                    var container = ContainerLocator.Container;
                    view = container.Resolve(container.GetNavigationTarget(source) ?? throw new InvalidOperationException(source));
                    if (view is FrameworkElement element && element.DataContext == null)
                    {
                        ViewModelLocator.AutoWire(element);
                    }
                    views.Add(view);
                }
                host.Content = view;
                if (active != null && active != view && !KeepAlive(active))
                {
                    views.Remove(active);
                }
                if (record)
                {
                    if (current != null)
                    {
                        back.Push(current.Value);
                    }
                    forward.Clear();
                    current = (source, parameters);
                }
                Aware(view)?.OnNavigatedTo(context);
            }

            /// <summary>
            /// In this stub, the view is used when it is INavigationAware, and its DataContext only
            /// otherwise. Prism calls the method on both when both implement the interface.
            /// </summary>
            private static INavigationAware Aware(object view) =>
                view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;

            private static bool KeepAlive(object view) =>
                (view as IRegionMemberLifetime ?? (view as FrameworkElement)?.DataContext as IRegionMemberLifetime)?.KeepAlive != false;
        }
    }
}
