/*
 * Takes a tenant code from the user and resolves it through the common service API, prompting for
 * proxy credentials when asked. The result and the proxy info are copied into the shared options,
 * then WebView2 processes are disposed and navigation goes to the web view. Failures are stored as
 * per-property error lists exposed through INotifyDataErrorInfo, and Message shows the first
 * TenantCode error or, if there is none, the activation-required text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using CsCore;
using CsCore.Sandbox;
using OneGateLoginView.Services;
using OneGateLoginView.View;

namespace OneGateLoginView.ViewModel;

internal partial class TenantCodeViewModel : ObservableObject, INotifyDataErrorInfo
{
    private INavigationService navigationService;
    private ICommonServiceAPI commonServiceApi;
    private IContextService contextService;
    private ISandboxService sandboxService;

    [ObservableProperty]
    private string _tenantCode = "";

    /// <summary>
    /// Maps a property name to its messages; GetErrors may add empty lists, so HasErrors counts
    /// only non-empty ones.
    /// </summary>
    private readonly Dictionary<string, List<string>> currentErrors = new Dictionary<string, List<string>>();

    public TenantCodeViewModel(INavigationService navigationService, ICommonServiceAPI commonServiceApi, IContextService contextService, ISandboxService sandboxService)
    {
        this.navigationService = navigationService;
        this.commonServiceApi = commonServiceApi;
        this.contextService = contextService;
        this.sandboxService = sandboxService;
    }

    public string Message
    {
        get
        {
            return GetErrors("TenantCode").FirstOrDefault() ?? Properties.Resources.RcStrActivationRequired;
        }
    }

    [RelayCommand]
    private async Task Activate()
    {
        // Old errors are dropped before each attempt; bindings see this at the next AddError.
        ClearAllError();

        // An empty code adds the required-field error and makes no network call.
        if (string.IsNullOrEmpty(TenantCode)) {
            AddError("TenantCode", Properties.Resources.RcStrMsgErrTenantCodeIsRequired);
            return;
        }

        try {
            var info = await commonServiceApi.Resolve(TenantCode, (proxyInfo) =>
            {
                // プロンプトユーザー認証
                NetworkCredential? credential = Util.PromptProxyCredential(proxyInfo.Uri);
                // If the prompt returns null, both proxy fields become null.
                proxyInfo.UserName = credential?.UserName;
                proxyInfo.Password = credential?.Password;
            });

            // OneGateServerInfoに基づきConnectionInfoを更新
            var options = contextService.GetOptions();
            options.ConnectionInfo.From(info);
            
            options.ProxyInfo = commonServiceApi.GetProxyInfo();

            await WebViewViewModel.DisposeBeforeNavigation(sandboxService);
            navigationService.Navigate<WebViewViewModel>();
        }
        catch ( Exception ex ) {
            AddError("TenantCode", ex.Message);
        }
    }

    /// <summary>
    /// Stores each message only once per property, so the same text added twice is kept once; it
    /// then raises the change notifications and sets the taskbar to its error state.
    /// </summary>
    protected void AddError(string propertyName, string error)
    {
        if (!currentErrors.ContainsKey(propertyName))
        {
            currentErrors[propertyName] = new List<string>();
        }

        if (!currentErrors[propertyName].Contains(error))
        {
            currentErrors[propertyName].Add(error);
        }

        OnErrorsChanged(propertyName);

        WeakReferenceMessenger.Default.Send(new TaskBarChangeMessage(TaskBarState.Error));
    }

    public void ClearAllError()
    {
        currentErrors.Clear();
    }

    protected void RemoveError(string? propertyName)
    {
        if (currentErrors.ContainsKey(propertyName))
        {
            currentErrors.Remove(propertyName);
        }

        OnErrorsChanged(propertyName);
    }

    /// <summary>
    /// Raises change notifications for Message and HasErrors, then ErrorsChanged for the property
    /// if there are subscribers.
    /// </summary>
    private void OnErrorsChanged(string? propertyName)
    {
        this.OnPropertyChanged("Message");
        this.OnPropertyChanged("HasErrors");

        if (ErrorsChanged != null)
        {
            ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }

    #region INotifyDataErrorInfo Members

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// A null or empty name gets a new empty list that is not stored; an unknown name gets an empty
    /// list added to the dictionary; the stored list itself is returned.
    /// </summary>
    public IEnumerable<string> GetErrors(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return new List<string>();
        }

        if (!currentErrors.ContainsKey(propertyName))
        {
            currentErrors[propertyName] = new List<string>();
        }

        return currentErrors[propertyName];
    }

    IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
    {
        return GetErrors(propertyName);
    }

    /// <summary>
    /// エラーの有無を取得
    /// </summary>
    public bool HasErrors
    {
        get
        {
            return currentErrors.Where(v => v.Value.Count > 0).Count() > 0;
        }
    }
    #endregion
}
