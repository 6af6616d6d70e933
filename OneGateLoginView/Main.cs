using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using CsCore;
using CsCore.Sandbox;
using Microsoft.Extensions.DependencyInjection;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;

namespace OneGateLoginView;

/// <summary>
/// OneGate Login View Library.
/// </summary>
public static class Main
{
    /// <summary>
    /// Configure Services
    /// </summary>
    /// <param name="options">The Command line option.</param>
    /// <param name="exception">The Exception instance.</param>
    public static void ConfigureService(Options options, Exception exception)
    {
        // This replaces the process-wide provider. Ioc.Default accepts configuration only once and
        // throws on a second call.
        Ioc.Default.ConfigureServices(CreateServiceCollection(options, exception).BuildServiceProvider());
    }

    /// <summary>
    /// The services the login pages are joined by.
    /// </summary>
    internal static ServiceCollection CreateServiceCollection(Options options, Exception exception)
    {
        var serviceCollection = new ServiceCollection();

        serviceCollection.AddSingleton<IUIDispatcher, WPFDispatcher>();

        serviceCollection.AddSingleton<INavigationService, NavigationService>();

        // The options and exception are captured once here, and every resolve returns this same
        // instance.
        serviceCollection.AddSingleton<IContextService>(new ContextService(options, exception));

        serviceCollection.AddSingleton<ICommonServiceAPI>(new CommonServiceAPI());

        serviceCollection.AddSingleton<ISandboxService>(new SandboxOperations());

        // A single MainViewModel is shared by MainWindow and the navigation service. The page view
        // models are transient and are created anew on each resolve.
        serviceCollection.AddSingleton<MainViewModel>();

        serviceCollection.AddTransient<ErrorViewModel>();

        serviceCollection.AddTransient<HomeViewModel>();

        serviceCollection.AddTransient<ProgressViewModel>();

        serviceCollection.AddTransient<SandboxViewModel>();

        serviceCollection.AddTransient<TenantCodeViewModel>();

        serviceCollection.AddTransient<WebViewViewModel>();

        return serviceCollection;
    }
}
