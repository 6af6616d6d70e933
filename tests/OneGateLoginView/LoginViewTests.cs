/*
 * Drives the login window's page flow through LoginHarness, which wires the real services to a
 * synchronous dispatcher. Each test builds a harness from Options, runs a LoadedCommand and checks
 * which view model becomes the Content. The base class gives each test its own server and settings
 * database. Sandbox state is process-wide, so the harness deactivates the sandbox on Dispose. Some
 * tests set environment variables that the native sandbox library reads through getenv, and each
 * test resets them in finally so the next test starts clean.
 */
using CsCore;
using CsCore.Sandbox;
using OneGateLoginView.Properties;
using OneGateLoginView.ViewModel;
using Xunit;

namespace Tests.OneGateLoginView;

public class LoginViewTests : StandInServerTest
{

    /// <summary>
    /// Each call gets its own cache directory, so browser runs and cached data do not carry over
    /// between harnesses.
    /// </summary>
    private static Options NewOptions() => new Options { CacheDir = TestSupport.NewTempDir() };

    [Fact]
    public async Task StartUp_GoesToTenantCodeOrHome()
    {
        using (var first = new LoginHarness(NewOptions()))
        {
            // The progress page shows until LoadedCommand runs; with an empty settings database,
            // loading leads to the tenant-code page.
            Assert.IsType<ProgressViewModel>(first.Content);
            await first.Main.LoadedCommand.ExecuteAsync(null);
            Assert.IsType<TenantCodeViewModel>(first.Content);
        }

        // A tenant code saved before the next harness is built makes startup go straight to Home
        // and mark the tenant as registered in Options.
        new SettingDatabase().SaveConnectionInfo(new ConnectionInfo { TenantCode = "DEMO" });
        using var registered = new LoginHarness(NewOptions());
        await registered.Main.LoadedCommand.ExecuteAsync(null);
        Assert.IsType<HomeViewModel>(registered.Content);
        Assert.True(registered.Options.TenantCodeHasRegistered);

        // ResetTenant sends startup back to the tenant-code page even though a tenant is still
        // saved.
        using var reset = new LoginHarness(new Options { ResetTenant = true });
        await reset.Main.LoadedCommand.ExecuteAsync(null);
        Assert.IsType<TenantCodeViewModel>(reset.Content);
    }

    [Fact]
    public async Task StartUp_ShowsTheErrorPage_ForShowErrorAnUnavailableServiceOrAStartError()
    {
        using (var showError = new LoginHarness(new Options { ShowError = true }))
        {
            await showError.Main.LoadedCommand.ExecuteAsync(null);
            // ShowError opens the error page with its Next button visible;
            // ErrorPage_LoginQuitAndNext relies on this to step through the titles.
            Assert.True(Assert.IsType<ErrorViewModel>(showError.Content).NextButtonIsVisible);
        }

        // An exception given to the harness is passed into Main.CreateServiceCollection, and
        // loading then shows it as a general error with its message as the description and no
        // login button.
        using (var started = new LoginHarness(NewOptions(), new ArgumentException("bad argument")))
        {
            await started.Main.LoadedCommand.ExecuteAsync(null);
            var error = Assert.IsType<ErrorViewModel>(started.Content);
            Assert.Equal((Resources.RsStrTitleErrOccured, "bad argument", false), (error.Title, error.Description, error.LoginButtonIsVisible));
        }

        // With this variable set, startup is expected to report the secure browser as unavailable
        // and to show RebootRequiredException's message.
        TestSupport.SetNativeEnv("WEVENTNOTIFY_REBOOT_REQUIRED", "1");
        try
        {
            using var unavailable = new LoginHarness(NewOptions());
            await unavailable.Main.LoadedCommand.ExecuteAsync(null);
            var error = Assert.IsType<ErrorViewModel>(unavailable.Content);
            Assert.Equal(Resources.RsStrTitleSecureBrowserIsNotAvailable, error.Title);
            Assert.Equal(new RebootRequiredException().Message, error.Description);
        }
        finally
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_REBOOT_REQUIRED", null);
        }
    }

    [Fact]
    public async Task StartUp_WithTheSandboxStillOn_OnlyDeactivatesAndQuits()
    {
        // The sandbox is switched on before startup, as if an earlier session had not ended.
        // Loading then shows only the sandbox page, and that page's LoadedCommand deactivates the
        // sandbox and sends QuitMessage. The work finishes in the background, hence WaitFor.
        var sandbox = new SandboxOperations();
        sandbox.Activate("og.example");
        using var login = new LoginHarness(NewOptions());

        await login.Main.LoadedCommand.ExecuteAsync(null);
        var page = Assert.IsType<SandboxViewModel>(login.Content);
        await page.LoadedCommand.ExecuteAsync(null);

        login.WaitFor(() => login.QuitReceived);
        Assert.False(sandbox.IsSandboxEnabled());
    }

    [Fact]
    public async Task TenantCode_EmptyKnownAndUnknown()
    {
        using var login = new LoginHarness(NewOptions());
        // Setting ContentViewModel directly skips startup, so the page is tested on its own.
        login.Main.ContentViewModel = login.Get<TenantCodeViewModel>();
        var page = (TenantCodeViewModel)login.Content;
        Assert.Equal(Resources.RcStrActivationRequired, page.Message);

        // Activating with no code keeps the page, sets the required-code message and flags a
        // validation error.
        await page.ActivateCommand.ExecuteAsync(null);
        Assert.Equal(Resources.RcStrMsgErrTenantCodeIsRequired, page.Message);
        Assert.True(page.HasErrors);

        page.TenantCode = "NOSUCH";
        await page.ActivateCommand.ExecuteAsync(null);
        // An unknown code gets its message from CsCore's resources, not this project's, and the
        // page stays in place.
        Assert.Equal(global::CsCore.Properties.Resources.RsStrMsgTenantIsNotExists, page.Message);
        Assert.Same(page, login.Content);

        page.TenantCode = "DEMO";
        await page.ActivateCommand.ExecuteAsync(null);
        Assert.IsType<WebViewViewModel>(login.Content);
        // A known code moves on to the web view and stores both the tenant code and the server's
        // base URL in the shared Options.
        Assert.Equal(("DEMO", server.BaseUrl), (login.Options.TenantCode, login.Options.ConnectionInfo.BaseUrl));
    }

    /// <summary>
    /// Each exit code of the scripted browser maps to one outcome: 0 quits, 1 returns Home, and 2
    /// to 5 show a forced-logout error whose message comes from the table below.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    public async Task SandboxSession_RunsTheBrowser_AndRoutesOnItsExitCode(int exitCode)
    {
        // The saved connection lets startup reach Home first. The sandbox page is then opened by
        // navigation, with options built from that connection and this test's cache directory.
        new SettingDatabase().SaveConnectionInfo(new ConnectionInfo { TenantCode = "DEMO", Server = "og.example", Port = 443 });
        var options = NewOptions();
        // WriteBrowser creates a script that exits with the given code after half a second, which
        // is long enough to see the sandbox switched on while it runs.
        options.BrowserProcesName = LoginHarness.WriteBrowser(exitCode);
        using var login = new LoginHarness(options);
        await login.Main.LoadedCommand.ExecuteAsync(null);
        var sandbox = login.Get<ISandboxService>();

        login.Get<global::OneGateLoginView.Services.INavigationService>().Navigate<SandboxViewModel>(
            SandboxViewModel.GetNavigationContext(SandboxViewModel.Mode.Normal, new OneGateWebAPI { ConnectionInfo = options.ConnectionInfo }.ToOptions(null, null, options.CacheDir)));
        await ((SandboxViewModel)login.Content).LoadedCommand.ExecuteAsync(null);
        Assert.True(sandbox.IsSandboxEnabled());

        // the page shows once NavigatedTo has filled it in
        login.WaitFor(() => login.QuitReceived || login.Content is HomeViewModel || login.Content is ErrorViewModel { Description: not null });
        // Whatever the exit code, the sandbox is switched off once the browser has exited.
        Assert.False(sandbox.IsSandboxEnabled());
        // Trace for exit code 4: the error page must show the forced-logout title and the
        // no-license message.
        var expected = new Dictionary<int, string>
        {
            [2] = Resources.RsStrMsgServiceRestarted,
            [3] = Resources.RsStrMsgAutoAuthFailedCertificateError,
            [4] = Resources.RsStrMsgAutoAuthFailedNoLicense,
            [5] = Resources.RsStrMsgAutoAuthFailed,
        };
        switch (exitCode)
        {
            case 0:
                Assert.True(login.QuitReceived);
                break;
            case 1:
                Assert.IsType<HomeViewModel>(login.Content);
                break;
            default:
                var error = Assert.IsType<ErrorViewModel>(login.Content);
                Assert.Equal((Resources.RsStrTitleForcedLogout, expected[exitCode]), (error.Title, error.Description));
                break;
        }
    }

    [Fact]
    public async Task SandboxSession_BrowserThatFailsToStart_SwitchesTheSandboxOffAgain()
    {
        // The options are filled in by hand and Main is never loaded, so only the sandbox page
        // runs.
        var options = NewOptions();
        options.ConnectionInfo = new ConnectionInfo { TenantCode = "DEMO", Server = "og.example", Port = 443 };
        options.BrowserProcesName = "no-such-browser";
        using var login = new LoginHarness(options);
        login.Get<global::OneGateLoginView.Services.INavigationService>().Navigate<SandboxViewModel>(
            SandboxViewModel.GetNavigationContext(SandboxViewModel.Mode.Normal, options));

        await ((SandboxViewModel)login.Content).LoadedCommand.ExecuteAsync(null);

        // A browser that cannot be started gives the start-failure title with the login button
        // shown. The sandbox, switched on for the attempt, must be off again.
        var error = Assert.IsType<ErrorViewModel>(login.Content);
        Assert.Equal((Resources.RsStrTitleFailedStartBrowserProcess, true), (error.Title, error.LoginButtonIsVisible));
        Assert.False(login.Get<ISandboxService>().IsSandboxEnabled());
    }

    [Fact]
    public async Task SandboxSession_ServiceRestart_EndsTheBrowserAsAForcedLogout()
    {
        // Moving this file's write time ahead below is expected to read as a service restart.
        var stamp = Path.Combine(TestSupport.NewTempDir(), "service");
        File.WriteAllText(stamp, "");
        TestSupport.SetNativeEnv("WEVENTNOTIFY_SERVICE_STAMP", stamp);
        try
        {
            new SettingDatabase().SaveConnectionInfo(new ConnectionInfo { TenantCode = "DEMO", Server = "og.example", Port = 443 });
            var options = NewOptions();
            // The browser would run for 60 seconds and then exit with 0, so an error page within
            // the 30-second wait can only come from the restart.
            options.BrowserProcesName = LoginHarness.WriteBrowser(0, 60);
            using var login = new LoginHarness(options);
            await login.Main.LoadedCommand.ExecuteAsync(null);
            login.Get<global::OneGateLoginView.Services.INavigationService>().Navigate<SandboxViewModel>(
                SandboxViewModel.GetNavigationContext(SandboxViewModel.Mode.Normal, new OneGateWebAPI { ConnectionInfo = options.ConnectionInfo }.ToOptions(null, null, options.CacheDir)));
            await ((SandboxViewModel)login.Content).LoadedCommand.ExecuteAsync(null);

            File.SetLastWriteTimeUtc(stamp, DateTime.UtcNow.AddMinutes(1));

            // the service is polled each second, and the browser gets five seconds to close
            login.WaitFor(() => login.Content is ErrorViewModel { Description: not null }, 30);
            var error = (ErrorViewModel)login.Content;
            Assert.Equal((Resources.RsStrTitleForcedLogout, Resources.RsStrMsgServiceRestarted), (error.Title, error.Description));
            Assert.False(login.Get<ISandboxService>().IsSandboxEnabled());
        }
        finally
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_SERVICE_STAMP", null);
        }
    }

    [Fact]
    public async Task SandboxSession_RefusedWhileAnIllegalProcessRuns_ListsIt()
    {
        // The process is started outside this process tree, because the login view waits for its
        // own descendants. Its unique name is then listed as illegal through the environment.
        using var process = TestSupport.StartDetachedSleep(out var name);
        TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", name);
        try
        {
            var options = NewOptions();
            options.ConnectionInfo = new ConnectionInfo { TenantCode = "DEMO", Server = "og.example", Port = 443 };
            using var login = new LoginHarness(options);
            login.Get<global::OneGateLoginView.Services.INavigationService>().Navigate<SandboxViewModel>(
                SandboxViewModel.GetNavigationContext(SandboxViewModel.Mode.Normal, options));

            await ((SandboxViewModel)login.Content).LoadedCommand.ExecuteAsync(null);

            var error = Assert.IsType<ErrorViewModel>(login.Content);
            Assert.Equal(Resources.RsStrTitleWrappingBoxServiceIsNotAvailable, error.Title);
            Assert.Contains(Resources.RsStrMsgCloseIllegalProcess, error.Description);
            // The description lists each illegal process as its id followed by its name in
            // brackets. The process is killed in finally even if an assertion fails.
            Assert.Contains($"{process.Id}: [{name}]", error.Description);
        }
        finally
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", null);
            process.Kill();
        }
    }

    [Fact]
    public async Task ErrorPage_LoginQuitAndNext()
    {
        using var login = new LoginHarness(new Options { ShowError = true });
        await login.Main.LoadedCommand.ExecuteAsync(null);
        var page = (ErrorViewModel)login.Content;

        // Next steps through sample titles: the first press and nine more give ten distinct
        // titles, and the eleventh press wraps back to the first.
        page.NextCommand.Execute(null);
        var first = page.Title;
        var titles = new HashSet<string> { first };
        for (var i = 0; i < 9; i++)
        {
            page.NextCommand.Execute(null);
            titles.Add(page.Title);
        }
        page.NextCommand.Execute(null);
        Assert.Equal(10, titles.Count);
        Assert.Equal(first, page.Title);

        // Quit only sends QuitMessage and the page stays usable, so the login button can still be
        // tested afterwards.
        page.QuitCommand.Execute(null);
        Assert.True(login.QuitReceived);

        // Login goes to the tenant-code page while no tenant is registered, and to the web view
        // once TenantCodeHasRegistered is set.
        await page.LoginCommand.ExecuteAsync(null);
        Assert.IsType<TenantCodeViewModel>(login.Content);
        login.Options.TenantCodeHasRegistered = true;
        await page.LoginCommand.ExecuteAsync(null);
        Assert.IsType<WebViewViewModel>(login.Content);
    }

    [Fact]
    public async Task Closed_RemovesTheLoginProcess_AndDeactivates()
    {
        using var login = new LoginHarness(NewOptions());
        await login.Main.LoadedCommand.ExecuteAsync(null);
        var sandbox = login.Get<ISandboxService>();
        sandbox.Activate("og.example");
        // The id is read before closing, because closing is expected to remove the process
        // registered under it.
        var id = login.Get<global::OneGateLoginView.Services.IContextService>().GetSettingId();

        await login.Main.ClosedCommand.ExecuteAsync(null);

        Assert.False(sandbox.IsSandboxEnabled());
        // DelProcess throwing SandBoxAPIError shows that the entry is already gone.
        Assert.Throws<SandBoxAPIError>(() => sandbox.DelProcess(id));
    }
}
