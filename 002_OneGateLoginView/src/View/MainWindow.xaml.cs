using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;

namespace OneGateLoginView.View;

using System.Windows;

/// <summary>
/// Service function binding class.
/// </summary>
public partial class MainWindow : Window,
    IRecipient<QuitMessage>,
    IRecipient<TaskBarChangeMessage>,
    IRecipient<HideMessage>,
    IRecipient<ShowMessage>,
    IRecipient<CanCloseMessage>
{
    private readonly MainViewModel m_mainViewModel;
    private readonly IContextService m_contextService;
    private readonly IUIDispatcher m_uiDispatcher;

    /// <summary>
    /// constructor.
    /// </summary>
    public MainWindow()
    {
        // Main.ConfigureService must have run first, or GetRequiredService throws. DataContext is
        // set before InitializeComponent so the XAML bindings resolve against the view model from
        // the start.
        m_mainViewModel = Ioc.Default.GetRequiredService<MainViewModel>();
        m_contextService = Ioc.Default.GetRequiredService<IContextService>();
        m_uiDispatcher = Ioc.Default.GetRequiredService<IUIDispatcher>();

        DataContext = m_mainViewModel;

        this.InitializeComponent();
    }

    /// <summary>
    /// Messages may arrive off the UI thread, so each handler marshals through the dispatcher
    /// before touching window state.
    /// </summary>
    void IRecipient<QuitMessage>.Receive(QuitMessage message)
        => m_uiDispatcher.InvokeOnUiThread(Quit);

    void IRecipient<TaskBarChangeMessage>.Receive(TaskBarChangeMessage message)
        => m_uiDispatcher.InvokeOnUiThread(() => ShowInTaskbar = message.Value.Item1);

    void IRecipient<HideMessage>.Receive(HideMessage message)
        => m_uiDispatcher.InvokeOnUiThread(() => Visibility = Visibility.Collapsed);

    void IRecipient<ShowMessage>.Receive(ShowMessage message)
        => m_uiDispatcher.InvokeOnUiThread(() => Visibility = Visibility.Visible);

    void IRecipient<CanCloseMessage>.Receive(CanCloseMessage message)
        => m_uiDispatcher.InvokeOnUiThread(() => message.Value.Item2 = false); // WPF版では利用しない
}
