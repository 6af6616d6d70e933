/*
 * Checks the process queries in CsCore.Sandbox against real sleep processes started through
 * TestSupport. WEVENTNOTIFY_* environment settings, set with TestSupport.SetNativeEnv, decide
 * which names count as illegal. Each setting is reset in a finally block so later tests start
 * clean. A sandbox process must start after WEventNotify.Activate for the queries to report it.
 */
using System.Diagnostics;
using CsCore.Sandbox;
using Xunit;

namespace Tests.CsCore;

public class ProcessOperationsTests
{
    [Fact]
    public void FindIllegalProcess_ReportsTheProcessesThePolicyNames()
    {
        using var process = TestSupport.StartNamedSleep(out var name);
        try
        {
            // The setting is a comma-separated list of names, and only the entry that matches the
            // sleep process is reported.
            TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", "other," + name);
            var info = ProcessOperations.FindIllegalProcess();

            Assert.False(info.HasError);
            var found = Assert.Single(info.Processes);
            Assert.Equal((uint)process.Id, found.Id);
            // Only the end of Name is compared, since the reported name may carry more than the
            // bare process name.
            Assert.EndsWith(name, found.Name);

            TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", "other");
            Assert.Empty(ProcessOperations.FindIllegalProcess().Processes);
        }
        finally
        {
            TestSupport.SetNativeEnv("WEVENTNOTIFY_ILLEGAL_PROCESSES", null);
            process.Kill();
        }
    }

    [Fact]
    public void SandboxProcesses_AreFoundOnlyWhileActive_AndTerminated()
    {
        Assert.Empty(ProcessOperations.FindSandboxProcessList());
        WEventNotify.AddProcessSetting(Environment.ProcessPath, out var id);
        using var before = TestSupport.StartNamedSleep(out _);
        Thread.Sleep(50); // process start times are counted in 10 ms ticks
        // Only processes started after Activate count. The earlier process must stay out of the
        // list and survive TerminateProcess.
        WEventNotify.Activate("server.example");
        using var child = TestSupport.StartNamedSleep(out var name);
        try
        {
            var list = ProcessOperations.FindSandboxProcessList().ToList();
            var entry = Assert.Single(list);
            Assert.Equal((uint)child.Id, entry.Id);
            Assert.Equal(name, entry.Title);

            ProcessOperations.TerminateProcess(list);
            Assert.True(child.WaitForExit(5000));
            Assert.False(before.HasExited);
        }
        finally
        {
            WEventNotify.Deactivate();
            WEventNotify.DelProcessSetting(id);
            before.Kill();
        }
    }

    [Fact]
    public void BuildProcessListString_FillsMissingParts()
    {
        var lines = ProcessOperations.BuildProcessListString(new[]
        {
            new ProcessEntity(42, null, null),
            new ProcessEntity(7, "a.exe", "Title"),
        });
        // A missing title shows as "[no title]" and a missing name as "no name". Empty strings
        // give the same text.
        Assert.Equal(new[] { "42: [no title] no name", "7: [Title] a.exe" }, lines);
        Assert.Equal(lines[0], new ProcessEntity(42, "", "").ToDisplayString());
    }
}
