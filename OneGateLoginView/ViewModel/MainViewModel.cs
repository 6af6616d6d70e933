/*
 * Defines messages for taskbar state, hiding, showing and close permission, plus the shell view
 * model that hosts the current content view model. Loaded registers the process with the sandbox,
 * loads connection info and routes to the sandbox, error, home or tenant code screen, sending any
 * exception to the error screen. The ContentViewModel setter disposes the web view when a new one
 * arrives, signals the taskbar state and disposes the replaced view model. Closed removes the
 * process registration, cancels the shared token and deactivates the sandbox. URL changes arrive
 * through the messenger and feed the address bar, which Go pushes into the active web view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CsCore;
using CsCore.Sandbox;
using OneGateLoginView.Services;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace OneGateLoginView.ViewModel;
/// <summary>
/// TaskBarState Change Messages
/// </summary>
internal class TaskBarChangeMessage : ValueChangedMessage<TaskBarState>
{
    /// <summary>
    /// Carries the state that the ContentViewModel setter broadcasts: Error for the error screen
    /// and Normal for every other screen.
    /// </summary>
    public TaskBarChangeMessage(TaskBarState value) : base(value)
    {
    }
}

/// <summary>
/// Hide Messages
/// </summary>
internal class HideMessage
{
}
/// <summary>
/// Show Messages
/// </summary>
internal class ShowMessage
{
}

/// <summary>
/// CanClose Messages
/// </summary>
internal class CanCloseMessage : ValueChangedMessage<bool>
{
    public CanCloseMessage(bool canClose) : base(canClose)
    {
    }

}
internal partial class MainViewModel : ObservableObject, IRecipient<UrlChangedMessage>
{
    INavigationService navigationService;
    IContextService contextService;
    
    CsCore.Sandbox.ISandboxService? sandboxService;
    Options? options;
    public CancellationTokenSource CancellationTokenSource { get; } = new();
    string _addressBarurl;
    /// <summary>
    /// Starts as a progress screen showing the initializing message, so there is content before
    /// Loaded has chosen a screen.
    /// </summary>
    INotifyPropertyChanged _contentViewModel = new ProgressViewModel { Message = Properties.Resources.RsStrMsgInitializing };
    public MainViewModel(INavigationService navigationService,IContextService contextService, ISandboxService sandboxService)
    {
        this.navigationService = navigationService;
        this.contextService = contextService;
        this.sandboxService = sandboxService;

        // RegisterAll subscribes this instance for every IRecipient interface it implements, here
        // UrlChangedMessage, and the messenger keeps only a weak reference to it.
        Register();
    }
    [ObservableProperty]
    bool isDebugMode=false;
    void Register()
    {
        WeakReferenceMessenger.Default.RegisterAll(this);
    }
    [RelayCommand]
    private async Task Loaded()
    {
        try
        {
            // Surfaces an error recorded earlier in the context, so the catch blocks below turn it
            // into an error screen.
            contextService.ThrowIfErrorHasOccured();
            options = contextService.GetOptions();

            // Sandbox calls run off the UI thread; the result is false when the sandbox is already
            // enabled and true once the service has been confirmed available.
            bool result = await Task.Run(() =>
            {
                // The id from registering the current executable is stored in the context so that
                // Closed can remove the same registration.
                var settingId = sandboxService.AddParentProcess(Process.GetCurrentProcess().MainModule.FileName);
                contextService.SetSettingId(settingId);
                if (sandboxService.IsSandboxEnabled())
                {
                    return false;
                }
                else
                {
                    sandboxService.ThrowIfServiceUnAvailable();
                    var isUiLanguageChanged = new SettingDatabase().UILanguageIsChanged();
                    // Resets the language preferences only when the settings database reports that
                    // the UI language has changed.
                    if (isUiLanguageChanged)
                    {
                        Util.ResetLanguageSettingsFromWebView2Preferences(options);
                    }
                    return true;
                }
            });
            // With ResetTenant, connection info is emptied and TenantCodeHasRegistered is left as
            // the options already had it.
            if (options.ResetTenant)
            {
                options.ConnectionInfo = new();

            }
            else
            {
                options.ConnectionInfo = new SettingDatabase().GetConnectionInfo(options.IgnoreUpdaterTenant);

                // Marks the tenant as registered only when the options report a tenant code;
                // nothing here clears the flag.
                if (options.HasTenantCode)
                {
                    options.TenantCodeHasRegistered = true;
                }
            }
            // An already enabled sandbox goes to the sandbox screen in ActivatedBefore mode and
            // skips the rest of the routing and the debug flag.
            if (!result)
            {
                var navigationContext = SandboxViewModel.GetNavigationContext(SandboxViewModel.Mode.ActivatedBefore);
                navigationService.Navigate<SandboxViewModel>(navigationContext);
                return;
            }
            IsDebugMode = options.IsDebugMode;
            // Routing priority: ShowError wins first, then a registered tenant opens home, and
            // otherwise tenant code entry opens.
            if (options.ShowError)
            {
                navigationService.Navigate<ErrorViewModel>();
            }
            else if (options.TenantCodeHasRegistered)
            {
                navigationService.Navigate<HomeViewModel>();
            }
            else
            {
                navigationService.Navigate<TenantCodeViewModel>();
            }
        }
        catch (SandBoxUnavailableError e)
        {
            // Sandbox unavailability gets its own title and hides the Login button by passing
            // false.
            var navigationContext = ErrorViewModel.GetNavigationContext(Properties.Resources.RsStrTitleSecureBrowserIsNotAvailable, e.Message, false);
            navigationService.Navigate<ErrorViewModel>(navigationContext);

        }
        catch (Exception e)
        {
            // Any other exception is logged in full and shown under the generic title, also with
            // Login hidden.
            Logger.Instance.WriteErrorLog(e.ToString());
            var navigationContext = ErrorViewModel.GetNavigationContext(Properties.Resources.RsStrTitleErrOccured, e.Message,false);
            navigationService.Navigate<ErrorViewModel>(navigationContext);
        }

        return;


    }

    [RelayCommand]
    private async Task Closed()
    {

        try
        {
            var settingId = contextService.GetSettingId();
            if (!settingId.IsZero)
            {
                // A failure here is logged, and the second try block below still runs the
                // cancellation and deactivation.
                sandboxService.DelProcess(settingId);
            }
        }
        catch (Exception e)
        {
            Logger.Instance.WriteErrorLog(e.ToString());
        }


        try
        {
            // Cancels the shared source before deactivating; errors from either are swallowed, so
            // the closing debug log is always written.
            contextService.GetCancellationSource().Cancel();
            await DeactivateSandbox();
        }
        catch
        {
        }
        Logger.Instance.WriteDebugLog("Closed");
    }
    public void Receive(UrlChangedMessage message)
    {
        Logger.Instance.WriteDebugLog("Receive UrlChangedMessage " + message.Value);
        // Assigns through the property so SetProperty raises the change notification for the bound
        // address bar.
        AddressBarUrl = message.Value;
    }


    public string AddressBarUrl { 
        get => _addressBarurl;
        set => SetProperty(ref _addressBarurl, value); }
    public INotifyPropertyChanged? ContentViewModel
    {
        get => _contentViewModel;
        set
        {
            INotifyPropertyChanged? oldValue = _contentViewModel;
            // A new web view first broadcasts the dispose message so the previous WebView2 control
            // is released before the new content is bound.
            if (value?.GetType() == typeof(WebViewViewModel))
            {
                DisposeWebView2();
            }
            if (value?.GetType() == typeof(ErrorViewModel))
            {
                WeakReferenceMessenger.Default.Send(new TaskBarChangeMessage(TaskBarState.Error));

            }
            else
            {
                WeakReferenceMessenger.Default.Send(new TaskBarChangeMessage(TaskBarState.Normal));
            }
            // The old view model is disposed only after the new one is stored, so the bindings
            // switch before the old one is torn down.
            SetProperty(ref _contentViewModel, value);
            if (oldValue is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
    void HideMainWindow()
    {
        WeakReferenceMessenger.Default.Send(new HideMessage());
    }

    void ShowMainWindow()
    {
        WeakReferenceMessenger.Default.Send(new ShowMessage());
    }

    [RelayCommand]
    void Go()
    {
        if (ContentViewModel == null)
        {
            return;
        }
        // A typed URL is applied only when the current content is a web view; on any other screen
        // the command does nothing.
        if (ContentViewModel is not WebViewViewModel webViewViewModel)
        {
            return; 
        }
        webViewViewModel.Source = this.AddressBarUrl;
    }
    public void DisposeWebView2()
    {
        // Broadcasts the dispose message; its recipients perform the actual WebView2 teardown.
        WeakReferenceMessenger.Default.Send<View.Webview2DiposeMessage>();
    }

    [RelayCommand]
    void ClearSelectedCert()
    {
        // Clears the stored certificate selection in the settings database without navigating
        // anywhere.
        new SettingDatabase().ClearSelectedCert();
    }

    [RelayCommand]
    void ClearTenant()
    {
        // Only opens tenant code entry; it does not itself erase the stored connection info.
        navigationService.Navigate<TenantCodeViewModel>();
    }
    public async Task DeactivateSandbox()
    {
        try
        {
            // Deactivation runs off the UI thread; its exceptions are logged and not rethrown to
            // the caller.
            await Task.Run(() =>
            {
                this.sandboxService.Deactivate();
            });
        }
        catch (Exception e)
        {
            Logger.Instance.WriteErrorLog(e.ToString());
        }
    }

    public void NavigateOneGateLogin()
    {
        // Acts only while the home screen is the current content; from any other screen the call
        // does nothing.
        if (this.ContentViewModel.GetType() == typeof(HomeViewModel))
        {
            this.navigationService.Navigate<WebViewViewModel>();
        }
    }

}
