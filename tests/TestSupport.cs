using System.Diagnostics;
using System.Runtime.InteropServices;
using CsCore;
using OneGateServer;

// The stand-in sandbox library keeps process-wide state, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

static class TestSupport
{
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetEnv(string name, string value, int overwrite);

    [DllImport("libc", EntryPoint = "unsetenv")]
    private static extern int UnsetEnv(string name);

    /// <summary>Sets a variable the native stand-in reads with getenv.</summary>
    public static void SetNativeEnv(string name, string value)
    {
        if (value == null) UnsetEnv(name); else SetEnv(name, value, 1);
    }

    /// <summary>Starts a copy of sleep under a unique process name.</summary>
    public static Process StartNamedSleep(out string name, int seconds = 30)
    {
        name = "p" + Guid.NewGuid().ToString("N")[..10];
        var path = Path.Combine(Path.GetTempPath(), name);
        File.Copy("/bin/sleep", path, true);
        return Process.Start(path, seconds.ToString());
    }

    /// <summary>The same, but not below this process: the login view waits for its own descendants.</summary>
    public static Process StartDetachedSleep(out string name, int seconds = 30)
    {
        using var starter = StartNamedSleep(out name, 0);
        starter.WaitForExit();
        using var shell = Process.Start(new ProcessStartInfo("/bin/sh", $"-c \"'{Path.Combine(Path.GetTempPath(), name)}' {seconds} > /dev/null & echo $!\"") { RedirectStandardOutput = true });
        var pid = int.Parse(shell.StandardOutput.ReadLine());
        shell.WaitForExit();
        return Process.GetProcessById(pid);
    }

    public static string NewTempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}

/// <summary>Tests against the OneGate stand-in server, each with its own settings database.</summary>
public abstract class StandInServerTest : IDisposable
{
    protected readonly StubServer server = new StubServer(Path.Combine(AppContext.BaseDirectory, "tenants.json"));

    protected StandInServerTest()
    {
        server.Start(0);
        CommonServiceAPI.ServiceUrl = server.BaseUrl;
        SettingDatabase.DatabasePath = Path.Combine(TestSupport.NewTempDir(), "Setting.db");
    }

    public void Dispose() => server.Dispose();
}
