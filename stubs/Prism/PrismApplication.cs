// Stand-in for Prism.Unity's PrismApplication: only what VALDADEX uses.
using System.Windows;
using Prism.Ioc;
using Prism.Regions;

namespace Prism.Unity
{
    /// <summary>
    /// On start: the Startup handlers, RegisterTypes, CreateShell with the region manager set on it, OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container => ContainerLocator.Container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = ContainerLocator.Container = new Container();
            container.RegisterInstance(typeof(IRegionManager), new RegionManager());
            RegisterTypes(container);
            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, container.Resolve<IRegionManager>());
                MainWindow = shell;
            }
            OnInitialized();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
