// Stand-in for Prism.Core / Prism.Wpf (Prism.Mvvm, Prism.Commands, Prism.Events, Prism.Ioc): only what VALDADEX uses.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// AutoWireViewModel sets a view's DataContext to its view model: Views.X becomes ViewModels.XViewModel
    /// (ViewModels.XModel when X ends in View), made by the container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, (d, e) =>
            {
                if ((bool?)e.NewValue == true && d is FrameworkElement view)
                {
                    AutoWire(view);
                }
            }));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        public static void AutoWire(FrameworkElement view)
        {
            var viewType = view.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var viewModelType = viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            if (viewModelType != null)
            {
                view.DataContext = Ioc.ContainerLocator.Container.Resolve(viewModelType);
            }
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// CanExecute is always true and CanExecuteChanged never fires. Prism's DelegateCommand
        /// takes an optional canExecute delegate and raises the event through
        /// RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// A parameter that is not a T runs the action with default(T). Prism casts the parameter
        /// instead, so a wrong type throws InvalidCastException there.
        /// </summary>
        public void Execute(object parameter) => execute(parameter is T value ? value : default);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : base(_ => execute())
        {
        }

        public void Execute() => Execute(null);
    }
}

namespace Prism.Events
{
    /// <summary>
    /// Delivers each payload at once, on the publisher's thread, to the subscribers it holds.
    /// </summary>
    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                // Subscribers are held by strong references, so each one stays alive until it is
                // unsubscribed. Prism holds them weakly by default and returns a SubscriptionToken
                // from Subscribe.
                subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                subscribers.Remove(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (var action in current)
            {
                action(payload);
            }
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);

        void RegisterForNavigation(Type viewType, string name);
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry)
        {
            registry.RegisterForNavigation(typeof(TView), typeof(TView).Name);
            return registry;
        }
    }

    public static class ContainerLocator
    {
        public static Container Container { get; internal set; } = new Container();
    }

    /// <summary>
    /// Builds concrete types through their widest public constructor; instances registered are singletons.
    /// </summary>
    public class Container : IContainerProvider, IContainerRegistry
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly Dictionary<string, Type> navigationTargets = new Dictionary<string, Type>();

        public void RegisterInstance(Type type, object instance) => instances[type] = instance;

        public void RegisterForNavigation(Type viewType, string name) => navigationTargets[name] = viewType;

        public Type GetNavigationTarget(string name) => navigationTargets.GetValueOrDefault(name);

        public object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out var instance))
            {
                return instance;
            }
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
