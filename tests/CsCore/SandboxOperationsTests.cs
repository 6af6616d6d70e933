/*
 * Checks SandboxOperations across parent process registration, activation and its refusals,
 * service availability checks, and waiting for process exits. The native layer is steered through
 * WEVENTNOTIFY_* environment settings set with TestSupport.SetNativeEnv, and each test resets them
 * in a finally block. A setting id returned by AddParentProcess must be removed with DelProcess.
 * Processes started while the sandbox is active are ended by Deactivate.
 */
using System.Diagnostics;
using CsCore.Sandbox;
using Xunit;

namespace Tests.CsCore;

public class SandboxOperationsTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own SandboxOperations.
    /// </summary>
    private readonly SandboxOperations sandbox = new SandboxOperations();

    [Fact]
    public void ActivateThenDeactivate_EndsTheSandboxedProcesses()
    {
        // The test runner registers itself as the parent process, and the returned id is needed in
        // the finally block to remove the setting.
        var id = sandbox.AddParentProcess(Environment.ProcessPath);
        try
        {
            sandbox.ThrowIfServiceUnAvailable();
            sandbox.Activate("og.example");
            Assert.True(sandbox.IsSandboxEnabled());
            // This process starts while the sandbox is active, so Deactivate must end it within
            // five seconds.
            using var browser = TestSupport.StartNamedSleep(out _);

            sandbox.Deactivate();

            Assert.False(sandbox.IsSandboxEnabled());
            Assert.True(browser.WaitForExit(5000));
        }
        finally
        {
            sandbox.DelProcess(id);
        }
    }

    [Fact]
    public void Activate_IsRefusedWhileRegisteredProgramsOrIllegalProcessesRun()
    {
        using var program = TestSupport.StartNamedSleep(out var name);
        try
        {
            // The registered program check comes first. Its setting is cleared before the illegal
            // process setting, so the second Activate reaches the illegal process check.
            TestSupport.SetNativeEnv("WEVENTNOTIFY_REGISTERED_PROGRAMS", name);
            var registered = Assert.Throws<RegisteredProgramRunningException>(() => sandbox.Activate("og.example"));
            Assert.Equal(name, Assert.Single(registered.ProgramEntities).ToDisplayString());
            TestSupport.SetNativeEnv("WEVENTNOTIFY_REGISTERED_PROGRAMS", null);

            TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", name);
            var illegal = Assert.Throws<IllegalProcessRunningException>(() => sandbox.Activate("og.example"));
            Assert.Equal((uint)program.Id, Assert.Single(illegal.ProcessEntities).Id);
            // A refused activation leaves the sandbox disabled.
            Assert.False(sandbox.IsSandboxEnabled());
        }
        finally
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_REGISTERED_PROGRAMS", null);
            TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", null);
            program.Kill();
        }
    }

    [Fact]
    public void Activate_WithoutServer_FailsAsTheServiceRefuses()
    {
        // An empty server name makes activation fail, and the sandbox stays disabled.
        Assert.Throws<ActivationFailedException>(() => sandbox.Activate(""));
        Assert.False(sandbox.IsSandboxEnabled());
    }

    [Fact]
    public void ThrowIfServiceUnAvailable_TellsInstallTypeFromReboot()
    {
        try
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_REBOOT_REQUIRED", "1");
            Assert.Throws<RebootRequiredException>(sandbox.ThrowIfServiceUnAvailable);
            TestSupport.SetNativeEnv("WEVENTNOTIFY_INVALID_INSTALL_TYPE", "1");
            // With both settings present, an invalid install type takes precedence over a required
            // reboot.
            Assert.Throws<InvalidInstallTypeError>(sandbox.ThrowIfServiceUnAvailable);
        }
        finally
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_REBOOT_REQUIRED", null);
            TestSupport.SetNativeEnv("WEVENTNOTIFY_INVALID_INSTALL_TYPE", null);
        }
    }

    [Fact]
    public void DelProcess_RemovesTheSettingOnce()
    {
        var id = sandbox.AddParentProcess("/opt/login");
        Assert.False(id.IsZero);
        // A default SettingId is zero, while one returned by AddParentProcess is not.
        Assert.True(new SettingId().IsZero);

        sandbox.DelProcess(id);

        // A second removal of the same id throws SandBoxAPIError.
        Assert.Throws<SandBoxAPIError>(() => sandbox.DelProcess(id));
    }

    [Fact]
    public async Task WaitUntilProcessExited_GivesTheExitCode_OrReturnsOnCancel()
    {
        using var exiting = Process.Start("/bin/sh", "-c \"exit 4\"");
        Assert.Equal(4, await sandbox.WaitUntilProcessExited(exiting, CancellationToken.None));

        using var running = TestSupport.StartNamedSleep(out _);
        using var cancel = new CancellationTokenSource(200);
        // When the token is cancelled after 200 ms, the wait returns 2 instead of an exit code,
        // and the process is still running.
        Assert.Equal(2, await sandbox.WaitUntilProcessExited(running, cancel.Token));
        running.Kill();
    }

    [Fact]
    public void WaitDescendantProcessesExited_WaitsForTheSnapshot()
    {
        using var child = Process.Start("/bin/sleep", "0.5");
        // The snapshot is taken after the child starts, so the child is in it and the wait lasts
        // until it exits after about half a second.
        sandbox.SaveDescendantProcessesSnapShot();

        sandbox.WaitDescendantProcessesExited();

        Assert.True(child.HasExited);
    }

    [Fact]
    public void ServiceRestart_WhileActive_RaisesTheEvent()
    {
        var stamp = Path.Combine(TestSupport.NewTempDir(), "service");
        File.WriteAllText(stamp, "");
        TestSupport.SetNativeEnv("WEVENTNOTIFY_SERVICE_STAMP", stamp);
        using var raised = new ManualResetEventSlim();
        sandbox.ServiceRestartedAfterActivated += (s, e) => raised.Set();
        try
        {
            sandbox.Activate("og.example");
            // While the stamp file is unchanged, no restart is reported within 1.5 seconds.
            Assert.False(raised.Wait(1500));

            // Moving the stamp's write time forward by a minute is what must be seen as a service
            // restart.
            File.SetLastWriteTimeUtc(stamp, DateTime.UtcNow.AddMinutes(1));

            Assert.True(raised.Wait(5000));
        }
        finally
        {
            sandbox.Deactivate();
            TestSupport.SetNativeEnv("WEVENTNOTIFY_SERVICE_STAMP", null);
        }
    }
}
