/*
 * Shows an error screen whose title and description arrive in a NavigationContext built by
 * GetNavigationContext. NavigatedTo reads that context, writes the text to both the sandbox error
 * log and the shared logger, and clears any autofilled credential. Login returns to the web view
 * when a tenant code is registered, disposing the old one first, and otherwise opens tenant code
 * entry. Quit broadcasts a QuitMessage, and Next steps the title through the resource strings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using OneGateLoginView.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace OneGateLoginView.ViewModel;

internal partial class ErrorViewModel : ObservableObject,INavigationAware
{

    INavigationService navigationService;
    IContextService contextService;
    CsCore.Sandbox.ISandboxService sandboxService;
    [ObservableProperty]
    private string title;

    [ObservableProperty]
    private string description;
    [ObservableProperty]
    private bool loginButtonIsVisible = true;

    [ObservableProperty]
    private bool nextButtonIsVisible = false;

    private int title_index = 0;

    public ErrorViewModel(INavigationService navigationService,IContextService contextService, CsCore.Sandbox.ISandboxService sandboxService)
    {
        this.navigationService = navigationService;
        this.contextService = contextService;
        this.sandboxService = sandboxService;
        // The Next button is shown only when the ShowError option is on, the case in which
        // MainViewModel navigates here without any context.
        this.NextButtonIsVisible = this.contextService.GetOptions().ShowError;
    }
    [RelayCommand]
    private async Task Login()
    {
        if (contextService.GetOptions().TenantCodeHasRegistered)
        {
            // The previous web view is torn down and awaited before navigating, so the disposal
            // and the new web view do not overlap.
            await WebViewViewModel.DisposeBeforeNavigation(sandboxService);
            navigationService.Navigate<WebViewViewModel>();
        }
        else
        {
            navigationService.Navigate<TenantCodeViewModel>();

        }
    }
    
    [RelayCommand]
    private void Quit()
    {
        // Sent through the default weak-reference messenger; whichever recipient handles
        // QuitMessage does the quitting, and this view model holds no reference to it.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new QuitMessage());
    }

    [RelayCommand]
    void Next()
    {
        Type resourcesType = typeof(Properties.Resources);
        // Collects every public static string property of the resources class whose name starts
        // with RsStrTitle, in the order reflection returns them.
        List<PropertyInfo> properties = resourcesType.GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(x => x.PropertyType == typeof(string) && x.Name.StartsWith("RsStrTitle")).ToList();
        // Wraps around: with three matching titles, presses show indexes 0, 1 and 2, and the
        // fourth press resets title_index to 0 before reading.
        if(properties.Count<=title_index)
        {
            title_index = 0;
        }
        // The properties are static, so the target argument passed to GetValue is not used to
        // locate the value.
        Title = properties[title_index].GetValue(resourcesType, null) as string;
        Description = "error";
        title_index++;
    }

    public void NavigatedTo(NavigationContext navigationContext)
    {
        // Keys read here must match the ones GetNavigationContext writes: Title, Description and
        // LoginButtonIsVisible.
        this.Title = navigationContext.GetValueOrDefault<string>("Title");
        this.Description = navigationContext.GetValueOrDefault<string>("Description");
        sandboxService.WriteErrorLog(Title + Description);
        LoginButtonIsVisible = navigationContext.GetScalarOrDefault<bool>("LoginButtonIsVisible");
        CsCore.Logger.Instance.WriteErrorLog($"{Title} {Description}");

        // Drops any autofilled credential after an error; the null-conditional skips the call when
        // the context holds none.
        contextService.GetAutofilledCredential()?.Clear();
    }
    public void NavigatedFrom(NavigationContext navigationContext)
    {
       
    }
    /// <summary>
    /// Packs the three values NavigatedTo reads; loginButtonIsVisible defaults to true, and
    /// MainViewModel passes false for its error screens.
    /// </summary>
    public static NavigationContext GetNavigationContext(string title, string desctiption, bool loginButtonIsVisible = true)
    {
        NavigationContext navigationContext = new()
        {
            Parameters =
            {
                { "Title", title },{ "Description", desctiption }, {"LoginButtonIsVisible", loginButtonIsVisible }
            }
        };
        return navigationContext;
    }
    
}
