using System;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;

namespace OneGateLoginView.View;

public partial class SandBoxView : Window,
    IRecipient<DialogMessage>
{
    // ViewModel
    private readonly MainViewModel m_viewModel;

    private readonly INavigationService m_navigationService;

    public SandBoxView()
    {
        m_viewModel = Ioc.Default.GetRequiredService<MainViewModel>();
        m_navigationService = Ioc.Default.GetRequiredService<INavigationService>();

        // Navigation status text is routed into the shared view model's DisplayMessage.
        m_navigationService.MessageChanged += (_, message) =>
            m_viewModel.DisplayMessage = message;

        this.InitializeComponent();
    }

    /// <summary>
    /// Sandboxログイン画面終了時の動作
    /// </summary>
    private void MainWindow_Closing(object? sender, EventArgs e)
    {
        // Sandbox teardown must not stop the window from closing.
        try
        {
            // The call is skipped when ISandBox is null.
            ISandBox?.ExitProcess();
        }
        catch (Exception)
        {
            // 終了処理中の例外は無視する
        }
    }

    #region IRcepientハンドラ

    /// <summary>
    /// デバッグメッセージ表示
    /// </summary>
    /// <param name="message"></param>
    void IRecipient<DialogMessage>.Receive(DialogMessage message)
    {
        m_viewModel.DisplayMessage = message.Value;
    }

    #endregion
}
