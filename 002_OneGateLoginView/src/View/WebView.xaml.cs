using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;

namespace OneGateLoginView.View;

public class Webview2DiposeMessage;

/// <summary>
/// Webview2.xaml の相互作用ロジック
/// </summary>
public partial class WebViewView : Window,
    IRecipient<Webview2DiposeMessage>
{
    private readonly MainViewModel m_viewModel;
    private readonly INavigationService m_navigationServiece;

    public WebViewView()
    {
        m_viewModel = Ioc.Default.GetRequiredService<MainViewModel>();
        m_navigationServiece = Ioc.Default.GetRequiredService<INavigationService>();

        DataContext = m_viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// sandboxへメッセージを送信
    /// </summary>
    /// <returns></returns>
    public async Task<string> PostMessageToSandbox(string data)
    {
        // Serialising with JsonConvert turns data into a quoted, escaped JS string literal, so
        // quotes or newlines in it cannot break the script. The awaited result is the script's
        // return value, JSON-encoded.
        return await WebView.ExecuteScriptAsync($"sandbox_onego.post({JsonConvert.SerializeObject(data)});");
    }

    /// <summary>
    /// Once disposed, this WebView2 cannot run scripts, so PostMessageToSandbox fails after this.
    /// </summary>
    void IRecipient<Webview2DiposeMessage>.Receive(Webview2DiposeMessage message)
        => ((WebView2)WebView).Dispose();
}
