/*
 * Swaps the view model held in MainViewModel.ContentViewModel and notifies the outgoing and
 * incoming view models. A view model is either resolved from the service provider by type or
 * passed in ready-made. Both paths run on the UI dispatcher, set the new content, then call
 * NavigatedFrom on the old one and NavigatedTo on the new one when they implement
 * INavigationAware. A NavigationContext carries named parameters to both sides. When the caller
 * passes none, a single empty context is created, so both callbacks receive the same object.
 */
using CsCore;
using OneGateLoginView.ViewModel;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace OneGateLoginView.Services
{
    public class NavigationContext
    {
        public T? GetValueOrDefault<T>(string key) where T : class
        {
            return this.Parameters.GetValueOrDefault(key) as T;
        }

        public T GetScalarOrDefault<T>(string key) where T : struct
        {
            // A missing key, a null entry or a value of another type gives default(T), for example
            // 0 for int.
            return this.Parameters.GetValueOrDefault(key) is T value ? value : default;
        }

        public Dictionary<string, object> Parameters => this.parameters;

        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
    }

    public interface INavigationAware
    {
        void NavigatedTo(NavigationContext navigationContext);

        void NavigatedFrom(NavigationContext navigationContext);
    }

    public interface INavigationService
    {
        void Navigate<T>(NavigationContext? navigationContext = null) where T : class, INotifyPropertyChanged;

        void Navigate<T>(T vm, NavigationContext? navigationContext = null ) where T : class, INotifyPropertyChanged;
    }

    internal class NavigationService : INavigationService
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IUIDispatcher dispatcher;

        public NavigationService(IServiceProvider serviceProvider, IUIDispatcher dispatcher)
        {
            this.serviceProvider = serviceProvider;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Resolved from the provider on every access, not stored.
        /// </summary>
        private MainViewModel? MainViewModel => this.serviceProvider.GetService<MainViewModel>();

        public void Navigate<T>(NavigationContext? navigationContext = null) where T : class, INotifyPropertyChanged
        {
            var mainVM = this.MainViewModel;

            // Without a resolvable MainViewModel, the navigation is skipped with no error.
            if (mainVM == null)
            {
                return;
            }

            dispatcher.Invoke(() =>
            {
                Logger.Instance.WriteDebugLog($"Navigate {typeof(T).Name}");

                var vm = this.serviceProvider.GetService<T>();

                if (vm == null)
                {
                    // Dispatcher.Invoke rethrows this on the calling thread when T cannot be
                    // resolved.
                    throw new InvalidOperationException();
                }

                var old = mainVM.ContentViewModel;

                mainVM.ContentViewModel = vm;

                // Content is replaced before the callbacks, so NavigatedFrom and NavigatedTo run
                // with the new view model already in place.
                this.CallInterfaceIfINavigationAware(old, vm, navigationContext);
            });
        }

        public void Navigate<T>(T vm, NavigationContext? navigationContext = null) where T : class, INotifyPropertyChanged
        {
            this.dispatcher.Invoke(() =>
            {
                Logger.Instance.WriteDebugLog($"Navigate {typeof(T).Name}");

                // This overload has no null check and expects a MainViewModel to be registered.
                var old = this.MainViewModel!.ContentViewModel;

                this.MainViewModel.ContentViewModel = vm;

                this.CallInterfaceIfINavigationAware(old, vm, navigationContext);
            });
        }

       

        private void CallInterfaceIfINavigationAware(object? from, object to, NavigationContext? navigationContext)
        {
            // One context object is shared by both callbacks, so NavigatedFrom can put parameters
            // into it for NavigatedTo to read.
            navigationContext = navigationContext ?? new NavigationContext();

            if (from is INavigationAware fromVM)
            {
                fromVM.NavigatedFrom(navigationContext);
            }

            if (to is INavigationAware toVM)
            {
                toVM.NavigatedTo(navigationContext);
            }
        }
    }
}
