using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CsCore;
using Microsoft.Extensions.DependencyInjection;
using OneGateLoginView;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;

namespace Tests.OneGateLoginView;

/// <summary>The login pages as Main joins them, with the WPF dispatcher replaced by a synchronous one.</summary>
sealed class LoginHarness : IDisposable
{
    private sealed class SyncDispatcher : IUIDispatcher
    {
        public bool IsSynchronized => true;
        public void Invoke(Action action) => action();
        public void BeginInvoke(Action action) => action();
    }

    /// <summary>
    /// RegisterAll looks the recipient up in the helper the toolkit generated for the whole assembly,
    /// whose other overloads name the WPF views, which cannot load here; so the view models'
    /// registrations are entered in the toolkit's cache beforehand, made from their IRecipient interfaces.
    /// </summary>
    static LoginHarness()
    {
        var cache = (System.Runtime.CompilerServices.ConditionalWeakTable<Type, Action<IMessenger, object>>)typeof(IMessengerExtensions)
            .GetNestedType("DiscoveredRecipients", System.Reflection.BindingFlags.NonPublic)
            .GetField("RegistrationMethods").GetValue(null);
        var register = typeof(IMessengerExtensions).GetMethods()
            .Single(m => m.Name == "Register" && m.GetParameters().Length == 2 && m.GetGenericArguments().Length == 1);
        foreach (var type in new[] { typeof(MainViewModel), typeof(SandboxViewModel), typeof(WebViewViewModel) })
        {
            var messages = type.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRecipient<>))
                .Select(i => register.MakeGenericMethod(i.GetGenericArguments()[0])).ToList();
            cache.AddOrUpdate(type, (messenger, recipient) => messages.ForEach(m => m.Invoke(null, new[] { messenger, recipient })));
        }
    }

    private readonly ServiceProvider provider;
    private readonly object recipient = new object();

    public LoginHarness(Options options, Exception exception = null)
    {
        Options = options;
        var services = global::OneGateLoginView.Main.CreateServiceCollection(options, exception);
        services.AddSingleton<IUIDispatcher>(new SyncDispatcher());
        provider = services.BuildServiceProvider();
        WeakReferenceMessenger.Default.Register<QuitMessage>(recipient, (r, m) => QuitReceived = true);
    }

    public Options Options { get; }
    public bool QuitReceived { get; private set; }
    public MainViewModel Main => provider.GetRequiredService<MainViewModel>();
    public INotifyPropertyChanged Content => Main.ContentViewModel;
    public T Get<T>() => provider.GetRequiredService<T>();

    /// <summary>Waits for work the view models leave running (the browser's exit, deactivation).</summary>
    public void WaitFor(Func<bool> condition, int seconds = 10)
    {
        for (var i = 0; i < seconds * 20 && !condition(); i++) Thread.Sleep(50);
        Xunit.Assert.True(condition());
    }

    /// <summary>A browser that checks the hand-over is there and exits with the given code.</summary>
    public static string WriteBrowser(int exitCode, double seconds = 0.5)
    {
        var name = $"browser-{exitCode}-{Guid.NewGuid():N}";
        var path = Path.Combine(AppContext.BaseDirectory, name);
        File.WriteAllText(path, $"#!/bin/sh\n[ -n \"${Options.HandOverVariable}\" ] || exit 9\nsleep {seconds}\nexit {exitCode}\n");
        File.SetUnixFileMode(path, (UnixFileMode)0x1ED);
        return name;
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
        new global::CsCore.Sandbox.SandboxOperations().Deactivate();
        provider.Dispose();
    }
}
