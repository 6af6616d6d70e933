/*
 * Runs the sandboxed browser session after login. On Loaded it waits for WebView2's descendant
 * processes to exit, activates the sandbox against the configured server, starts the browser
 * process from options handed over by navigation, and waits for that process to exit. When the
 * browser ends, or a sandbox service restart cancels the wait, DeactivateSandbox switches the
 * sandbox off and maps the exit code to the Home page, a forced-logout error page or a quit.
 * NavigatedTo must run before Loaded, because it stores the mode and browser options that Loaded
 * reads, and it also blocks closing the main window while this view is shown.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using CsCore;
using CsCore.Sandbox;
using OneGateLoginView.Services;
using OneGateLoginView.View;
using OneGateLoginView.Properties;

namespace OneGateLoginView.ViewModel;

// ラッピングBOXの動作を開始して
// ブラウザプロセスの終了を待つ
internal partial class SandboxViewModel : ObservableObject, INavigationAware
{
    private INavigationService navigationService;
    private IContextService contextService;
    private ISandboxService sandboxService;

    /// <summary>
    /// Shared options from the context service, read once in the constructor; its ConnectionInfo
    /// supplies the server passed to Activate.
    /// </summary>
    private Options Options { get; set; }
    /// <summary>
    /// Set only in NavigatedTo from the navigation context, so it stays null until then.
    /// </summary>
    private Options? OptionsForBrowserProcess { get; set; }
    public OneGateWebAPI OneGateAPI { get; } = new OneGateWebAPI();

    /// <summary>
    /// Set in NavigatedTo; ActivatedBefore makes Loaded skip activation and go straight to
    /// deactivation.
    /// </summary>
    private Mode mode;

    /// <summary>
    /// Makes Loaded do its work only the first time it runs on this instance.
    /// </summary>
    private bool loadedBefore;
    /// <summary>
    /// Set by the restart handler; DeactivateSandbox then replaces the browser exit code with
    /// ServiceRestarted.
    /// </summary>
    private bool serviceRestarted;

    [ObservableProperty]
    private string message = Properties.Resources.RsStrMsgApplyingPolicy;

    public enum Mode
    {
        Normal,
        ActivatedBefore
    }

    public SandboxViewModel(INavigationService navigationService, IContextService contextService, ISandboxService sandboxService)
    {
        this.navigationService = navigationService;
        this.contextService = contextService;
        this.sandboxService = sandboxService;

        Options = contextService.GetOptions();
        
        OneGateAPI.ConnectionInfo = Options.ConnectionInfo;

        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    [RelayCommand]
    private async Task Loaded()
    {
        Logger.Instance.WriteDebugLog("Loaded");

        if (loadedBefore)
        {
            Logger.Instance.WriteDebugLog("LoadedBefore");
            return;
        }
        loadedBefore = true;

        // In ActivatedBefore mode nothing is started: the error is written to the sandbox log and
        // DeactivateSandbox runs with its default exit code.
        if (mode == Mode.ActivatedBefore)
        {
            sandboxService.WriteErrorLog(Properties.Resources.RsStrMsgLoginProcessCrashed);
            Logger.Instance.WriteInfoLog("Deactivate");

            ShowDeactivatingSandBox();
            DeactivateSandbox();
            return;
        }

        try
        {
            // A fresh cancellation source is made before each run, because the restart handler may
            // cancel it and the browser wait later uses its token.
            contextService.ResetCancellationTokenSource();
            await ActivateWrappingBoxService();

            Logger.Instance.WriteDebugLog("Subscribe ServiceRestartedAfterActivated");

            // The flag is cleared and the handler attached only after activation succeeded, so a
            // restart before that point is not recorded.
            serviceRestarted = false;
            sandboxService.ServiceRestartedAfterActivated += SandboxServiceRestartedAfterActivated;
        }
        catch (RegisteredProgramRunningException ex) {
            // Each blocking program goes on its own line under the message, after a blank line;
            // the error page keeps its login button.
            var strPrograms = string.Join(Environment.NewLine, ex.ProgramEntities.Select(x => x.ToDisplayString()));
            ShowError(
                Properties.Resources.RsStrTitleWrappingBoxServiceIsNotAvailable,
                Properties.Resources.RsStrMsgCloseRegisterdPrograms + Environment.NewLine + Environment.NewLine + strPrograms);
            return;
        }
        catch (IllegalProcessRunningException ex)
        {
            var strPrograms = string.Join(Environment.NewLine, ex.ProcessEntities.Select(x => x.ToDisplayString()));
            ShowError(
                Properties.Resources.RsStrTitleWrappingBoxServiceIsNotAvailable,
                Properties.Resources.RsStrMsgCloseIllegalProcess + Environment.NewLine + Environment.NewLine + strPrograms);
            return;
        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
            ShowError(Properties.Resources.RsStrTitleWrappingBoxServiceIsNotAvailable, ex.Message);
            return;
        }

        // ここからブラウザプロセス起動
        Process? browserProcess = null;
        try
        {
            // Falls back to SecureBrowser.exe when no browser process name is configured.
            browserProcess = await OptionsForBrowserProcess.RunBrowserProcess(Options.BrowserProcesName ?? "SecureBrowser.exe");
        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
            // The sandbox activated above is switched off again before logging in again is
            // offered; if that fails, the error page offers no login.
            sandboxService.ServiceRestartedAfterActivated -= SandboxServiceRestartedAfterActivated;
            // Deactivate runs on a worker thread, and an exception from it is logged and turned
            // into false instead of being thrown.
            var deactivated = await Task.Run(() =>
            {
                try
                {
                    sandboxService.Deactivate();
                    return true;
                }
                catch (Exception deactivateError)
                {
                    Logger.Instance.WriteErrorLog(deactivateError.ToString());
                    return false;
                }
            });
            ShowError(Properties.Resources.RsStrTitleFailedStartBrowserProcess, ex.Message, deactivated);
            return;
        }

        WaitUntilBrowserProcessExited(browserProcess);
    }

    /// <summary>
    /// Takes a snapshot of descendant processes, asks the view to dispose WebView2, waits for those
    /// descendants to exit and only then activates the sandbox with the configured server. All
    /// steps run on a worker thread, so an exception from any of them surfaces at the await in
    /// Loaded, which turns it into an error page.
    /// </summary>
    public Task ActivateWrappingBoxService()
    {
        return Task.Run(() =>
        {
            sandboxService.SaveDescendantProcessesSnapShot();

            // 子プロセスが終了するよう、WebView2を破棄する
            WeakReferenceMessenger.Default.Send(new Webview2DiposeMessage());

            sandboxService.WaitDescendantProcessesExited();
            sandboxService.Activate(Options.ConnectionInfo.Server);
        });
    }

    /// <summary>
    /// Puts the browser process into a job object, hides the main window, waits for the process to
    /// exit or the shared token to be cancelled, then shows the window again and deactivates with
    /// the returned code.
    /// </summary>
    public async Task WaitUntilBrowserProcessExited(Process sandboxProcess)
    {
        Logger.Instance.WriteDebugLog("WaitUntilBrowserProcessExited");

        JobObject job = null;

        // Failing to create or assign the job is only logged; the wait goes on without it.
        try
        {
            job = JobObject.CreateAsKillOnJobClose();
            job.AssignProcess(sandboxProcess);
        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
        }

        try
        {
            HideMainWindow();
            ShowDeactivatingSandBox();

            // This is the token reset in Loaded; the restart handler cancels it five seconds after
            // a service restart.
            var code = await sandboxService.WaitUntilProcessExited(sandboxProcess, contextService.GetCancellationSource().Token);

            try
            {
                sandboxProcess.Close();
            }
            catch
            {
            }

            ShowMainWindow();
            await DeactivateSandbox(code);
        }
        finally
        {
            sandboxProcess.Close();
   
            if (job != null)
            {
                job.Dispose();
            }
        }
    }

    /// <summary>
    /// Handles a sandbox service restart while the browser runs: it records the restart, notifies
    /// the browser through BrowserProcessUtil and cancels the shared token after 5000 ms.
    /// </summary>
    private void SandboxServiceRestartedAfterActivated(object? sender, EventArgs e)
    {
        serviceRestarted = true;

        Logger.Instance.WriteDebugLog("CancelAfter 5 seconds.");
        BrowserProcessUtil.SendServiceRestarted();
        contextService.GetCancellationSource().CancelAfter(5000);
    }

    /// <summary>
    /// Called with no argument, it sets the status text to the deactivating-sandbox message.
    /// </summary>
    public void ShowDeactivatingSandBox(string? message = default(string))
    {
        if (message == null)
        {
            Message = Properties.Resources.RsStrMsgDeactivatingWrappingBox;
        }
    }

    /// <summary>
    /// Switches the sandbox off, registers the current executable, and chooses the next screen from
    /// the browser exit code.
    /// </summary>
    public async Task DeactivateSandbox(int exit_code_of_browser = BrowserProcessExitCode.Quit)
    {
        Logger.Instance.WriteDebugLog("Unsubscribe ServiceRestartedAfterActivated");
        // Unsubscribed first, so a restart during deactivation no longer sets the flag or cancels
        // the token.
        sandboxService.ServiceRestartedAfterActivated -= SandboxServiceRestartedAfterActivated;

        try
        {
            await Task.Run(() =>
            {
                sandboxService.Deactivate();
            });
        }
        catch (SandBoxAPIError ex)
        {
            // A sandbox API error ends here on an error page without a login button.
            ShowError(
                Properties.Resources.RsStrTitleFailedDeactiveWrappingBox,
                ex.Message,
                false);
                return;
        }
        catch (SandboxedProcessRunningException)
        {
            // While sandboxed processes still run, the error is logged and a dialog is shown whose
            // action starts logoff.exe with no window; the started Process object is disposed at
            // once.
            sandboxService.WriteErrorLog(Properties.Resources.RsStrMsgSandboxedProcessRunning);

            WeakReferenceMessenger.Default.Send(new DialogMessage(Properties.Resources.RsStrMsgSandboxedProcessRunning, () =>
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = "logoff.exe";
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;

                using (System.Diagnostics.Process.Start(processStartInfo)) { }
            }));
            return;
        }
        catch (Exception ex)
        {
            // Any other deactivation error is only logged, and the exit-code handling below still
            // runs.
            Logger.Instance.WriteErrorLog(ex.ToString());
        }

        try
        {
            // The path of the current executable goes to AddParentProcess, and the value it
            // returns is stored as the setting id.
            contextService.SetSettingId(
                sandboxService.AddParentProcess(Process.GetCurrentProcess().MainModule.FileName));

            // A detected restart overrides the browser's code: a Logout code, for example, then
            // leads to the forced-logout page instead of Home.
            if (serviceRestarted == true)
            {
                Logger.Instance.WriteDebugLog($"Detected service is restarted. Change exit_code_of_browser:{exit_code_of_browser}");
                exit_code_of_browser = BrowserProcessExitCode.ServiceRestarted;
            }

            Logger.Instance.WriteDebugLog($"exit_code_of_browser:{exit_code_of_browser}");
            switch (exit_code_of_browser)
            {
                case BrowserProcessExitCode.Logout:
                    navigationService.Navigate<HomeViewModel>();
                    break;
                case BrowserProcessExitCode.ServiceRestarted:
                    ShowError(
                        Properties.Resources.RsStrTitleForcedLogout,
                        Properties.Resources.RsStrMsgServiceRestarted);
                    break;
                case BrowserProcessExitCode.AutoLoginCertificateError:
                    ShowError(
                        Properties.Resources.RsStrTitleForcedLogout,
                        Properties.Resources.RsStrMsgAutoAuthFailedCertificateError);
                    break;
                case BrowserProcessExitCode.AutoLoginNoLicense:
                    ShowError(
                        Properties.Resources.RsStrTitleForcedLogout,
                        Properties.Resources.RsStrMsgAutoAuthFailedNoLicense);
                    break;
                case BrowserProcessExitCode.AutoLoginFailed:
                    ShowError(
                        Properties.Resources.RsStrTitleForcedLogout,
                        Properties.Resources.RsStrMsgAutoAuthFailed);
                    break;
                // Any code not matched above sends QuitMessage.
                default:
                    WeakReferenceMessenger.Default.Send(new QuitMessage());
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
            ShowError(
                Properties.Resources.RsStrTitleErrOccured,
                ex.Message,
                false);
        }
    }

    /// <summary>
    /// Navigates to the error page; the login button is shown unless false is passed.
    /// </summary>
    public void ShowError(string title, string description, bool loginButtonIsVisible = true)
    {
        navigationService.Navigate<ErrorViewModel>(ErrorViewModel.GetNavigationContext(title, description, loginButtonIsVisible));
    }

    public void NavigatedTo(NavigationContext navigationContext)
    {
        // The main window cannot be closed while this view is active; NavigatedFrom allows it
        // again.
        ChangeCanCloseOfMainWindow(false);

        // コンテキストデータを取得
        OptionsForBrowserProcess = navigationContext.GetValueOrDefault<Options>("OptionsForBrowserProcess");
        mode = navigationContext.GetScalarOrDefault<Mode>("Mode");
    }

    public void NavigatedFrom(NavigationContext navigationContext)
    {
        ChangeCanCloseOfMainWindow(true);
    }

    /// <summary>
    /// Builds the context that NavigatedTo reads; the keys Mode and OptionsForBrowserProcess must
    /// match the ones it looks up.
    /// </summary>
    public static NavigationContext GetNavigationContext(Mode mode, Options? OptionsForBrowserProcess = null) {
        return new NavigationContext(){
            Parameters = {
                { "Mode", mode },
                { "OptionsForBrowserProcess", OptionsForBrowserProcess }
            }};
    }

    /// <summary>
    /// The main window is hidden, shown and made closable only through messages to the view.
    /// </summary>
    private void HideMainWindow()
    {
        WeakReferenceMessenger.Default.Send(new HideMessage());
    }

    private void ShowMainWindow()
    {
        WeakReferenceMessenger.Default.Send(new ShowMessage());
    }

    private void ChangeCanCloseOfMainWindow(bool canClose)
    {
        WeakReferenceMessenger.Default.Send(new CanCloseMessage(canClose));
    }
}
