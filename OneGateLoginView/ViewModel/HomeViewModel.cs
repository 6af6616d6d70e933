/*
 * Landing screen for a registered tenant: Login disposes the previous web view and then opens
 * WebViewViewModel, while NavigatedTo redirects to tenant code entry whenever the options report
 * that no tenant code is registered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OneGateLoginView.Services;
using System;
using System.Threading.Tasks;

namespace OneGateLoginView.ViewModel;

internal partial class HomeViewModel : ObservableObject, INavigationAware
{
    INavigationService navigationService;
    IContextService contextService;
    CsCore.Sandbox.ISandboxService sandboxService;
    public HomeViewModel(INavigationService navigationService, IContextService contextService, CsCore.Sandbox.ISandboxService sandboxService)
    {
        this.navigationService = navigationService;
        this.contextService = contextService;
        this.sandboxService = sandboxService;
    }

    [RelayCommand]
    private async Task Login()
    {
        await WebViewViewModel.DisposeBeforeNavigation(sandboxService);
        navigationService.Navigate<WebViewViewModel>();
    }

    public void NavigatedTo(NavigationContext navigationContext)
    {
        // Guards against reaching this screen without a tenant, since Login here assumes one and
        // goes straight to the web view.
        if (!contextService.GetOptions().TenantCodeHasRegistered)
        {
            navigationService.Navigate<TenantCodeViewModel>();

        }
    }
    public void NavigatedFrom(NavigationContext navigationContext)
    {
       
    }
}
