/*
 * Backs the login web page. It exposes the shared options and an OneGateWebAPI set up from their
 * connection and proxy info, resolves the tenant's FQDNs when none are set, and switches between a
 * progress view and the web view. After login, OnLoggedin activates through the API, builds
 * browser-process options and navigates to SandboxViewModel in Normal mode. TenantCodeViewModel
 * calls the static DisposeBeforeNavigation before navigating here, to dispose the WebView2 and
 * wait for its descendant processes.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Web.WebView2.Core;

using CsCore;
using CsCore.Sandbox;
using OneGateLoginView.Services;
using OneGateLoginView.View;
using OneGateLoginView.Properties;

namespace OneGateLoginView.ViewModel;

internal partial class WebViewViewModel : ObservableObject, IDisposable
{
    private INavigationService navigationService;
    private ICommonServiceAPI commonServiceApi;
    private ISandboxService sandboxService;
    private IContextService contextService;

    public Options Options { get; private set;}

    /// <summary>
    /// Read from the context service on every access and not cached here.
    /// </summary>
    public Credential Credential {
        get {
            return contextService.GetAutofilledCredential();
        }
    }
    public OneGateWebAPI OneGateAPI { get; } = new OneGateWebAPI();

    /// <summary>
    /// WebViewIsVisible is the negation of this flag and is notified together with it, so only one
    /// of the two views is shown at a time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WebViewIsVisible))]
    private bool progressViewIsVisible = true;

    [ObservableProperty]
    private ProgressViewModel progressViewModel = new ProgressViewModel() { Message = Properties.Resources.RsStrMsgConnectingOneGate };

    public WebViewViewModel(INavigationService navigationService, ICommonServiceAPI commonServiceAPI, ISandboxService sandboxService, IContextService contextService)
    {
        this.navigationService = navigationService;
        this.commonServiceApi = commonServiceAPI;
        this.sandboxService = sandboxService;
        this.contextService = contextService;

        Options = contextService.GetOptions();

        OneGateAPI.ConnectionInfo = Options.ConnectionInfo;
        OneGateAPI.ProxyInfo = Options.ProxyInfo;

        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    /// <summary>
    /// Follows the same steps as SandboxViewModel's activation without activating, and a failed
    /// wait for descendants is only logged so that navigation can go ahead.
    /// </summary>
    public static async Task DisposeBeforeNavigation(ISandboxService sandboxService)
    {
        await Task.Run(() =>
        {
            sandboxService.SaveDescendantProcessesSnapShot();

            // 子プロセスが終了するよう、WebView2を破棄する
            WeakReferenceMessenger.Default.Send(new Webview2DiposeMessage());

            try
            {
                sandboxService.WaitDescendantProcessesExited();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteErrorLog(ex.ToString());
            }
        });
    }

    /// <summary>
    /// 必要に応じ、FQDNを解決する
    /// </summary>
    public async Task ResolveFqdnIfNeed()
    {
        if (!Options.ConnectionInfo.IsFQDNSEmpty)
        {
            // FQDN設定済
            return;
        }

        try
        {
            var info = await commonServiceApi.Resolve(Options.TenantCode, (proxyInfo) =>
            {
                NetworkCredential? credential = Util.PromptProxyCredential(proxyInfo.Uri);
                proxyInfo.UserName = credential?.UserName;
                proxyInfo.Password = credential?.Password;
            });
            // The resolved server info goes into the API's connection settings, and the service's
            // current proxy info replaces the API's proxy info.
            OneGateAPI.ConnectionInfo.From(info);
            OneGateAPI.ProxyInfo = commonServiceApi.GetProxyInfo();
        }
        catch (Exception ex)
        {
            // Only an inner exception of exactly TenantIsNotExistsException, not a subclass,
            // clears the registered flag; the original exception is rethrown in every case.
            if (ex.InnerException?.GetType() == typeof(TenantIsNotExistsException))
            {
                // 続けてログインパッドでログインを試みると、非公開情報の取得に失敗するため
                try
                {
                    Logger.Instance.WriteDebugLog("Change TenantCodeHasRegistered flag to false");
                    Options.TenantCodeHasRegistered = false;
                }
                catch { } // 後続でエラーになるのでここではハンドルしない
            }

            throw;
        }
    }

    public void Initialize(CoreWebView2 coreWebView2)
    {
        OneGateAPI.InitializeFromOptions(Options, coreWebView2);
    }

    private string? _source;
    public string? Source
    {
        get { return _source; }
        set
        {
            // The URL message is sent on every set, even when the value did not change.
            base.SetProperty(ref _source, value, nameof(Source));
            WeakReferenceMessenger.Default.Send(new UrlChangedMessage(_source));
        }
    }

    public bool WebViewIsVisible
    {
        get
        {
            return !this.ProgressViewIsVisible;
        }
    }

    public void ShowError(string title, string description)
    {
        navigationService.Navigate<ErrorViewModel>(ErrorViewModel.GetNavigationContext(title, description, true));
    }

    public void ShowWebViewIfHidden()
    {
        Logger.Instance.WriteDebugLog("ShowWebViewIfHidden");

        ProgressViewIsVisible = false;
    }

    public void ShowProgress(string message)
    {
        this.ProgressViewModel.Message = message;
        this.ProgressViewIsVisible = true;
    }

    /// <summary>
    /// Activates through the API and marks the tenant code as registered; if that fails, it shows
    /// an error page with a login button and does not navigate.
    /// </summary>
    public async Task OnLoggedin(CoreWebView2 coreWebView2)
    {
        Logger.Instance.WriteDebugLog("OnLoggedin");

        try
        {
            await OneGateAPI.Activate(coreWebView2);
            Options.TenantCodeHasRegistered = true;
        }
        catch (Exception ex)
        {
            ShowError(Properties.Resources.RsStrTitleFailedActivate, ex.Message);
            return;
        }

        // A non-empty launch URL takes precedence; otherwise the page shown now is opened, and
        // both values go to ToOptions.
        string url = string.IsNullOrEmpty(Options.LaunchUrl) ? Source : Options.LaunchUrl;

        var optionsForBrowserProcess = OneGateAPI.ToOptions(url, Source, Options.CacheDir);
        navigationService.Navigate<SandboxViewModel>(
            SandboxViewModel.GetNavigationContext(SandboxViewModel.Mode.Normal, optionsForBrowserProcess));
        
        // The proxy info of the new browser options is written back to the shared options after
        // the navigation call.
        contextService.GetOptions().ProxyInfo = optionsForBrowserProcess.ProxyInfo;
    }

    public void Quit()
    {
        WeakReferenceMessenger.Default.Send(new QuitMessage());
    }

    public void ClearSelectedCert()
    {
        OneGateAPI.ClearSelectedCert();
    }

    public void Dispose()
    {
        // Errors while logging or disposing the API are swallowed, so Dispose does not throw.
        try
        {
            Logger.Instance.WriteDebugLog("Dispose");
            OneGateAPI?.Dispose();
        }
        catch { }
    }
}
