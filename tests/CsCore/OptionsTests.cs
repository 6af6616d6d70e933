/*
 * Checks how Options reaches a child browser process and comes back, how the login program's
 * command line is parsed, and how a resolved server fills a ConnectionInfo. It also checks which
 * browser exit codes count as forced logouts and which HTML body counts as a client certificate
 * error. The handover test runs a shell script in place of the browser. The script records the
 * handover environment variable and its first argument, and the test then replays both into
 * ParseAndLoad.
 */
using CsCore;
using Xunit;

namespace Tests.CsCore;

public class OptionsTests
{
    [Fact]
    public async Task RunBrowserProcess_HandsTheOptionsToParseAndLoad()
    {
        // The random eight-character suffix keeps the script's name unique in the shared output
        // folder.
        var exe = "handover-" + Guid.NewGuid().ToString("N")[..8];
        var output = Path.Combine(TestSupport.NewTempDir(), "out");
        // The script writes the handover variable to one file and its first argument to another,
        // which exposes exactly what RunBrowserProcess passed.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, exe),
            $"#!/bin/sh\nprintf '%s' \"${Options.HandOverVariable}\" > '{output}'\nprintf '%s' \"$1\" > '{output}.arg'\n");
        // 0x1ED is rwxr-xr-x (octal 755), so the script can be executed.
        File.SetUnixFileMode(Path.Combine(AppContext.BaseDirectory, exe), (UnixFileMode)0x1ED);
        var options = new Options
        {
            ConnectionInfo = new ConnectionInfo { TenantCode = "T1", Server = "og.example", Port = 8443 },
            ProxyInfo = new ProxyInfo { Uri = "http://proxy:8080", UserName = "u", Password = "p" },
            LaunchUrl = "https://start.example/",
            HomeUrl = "https://home.example/",
            UserInfo = new OneGateUserInfo { UserId = "user1", Surname = "Yamada" },
            RSAKey = "key",
            ApId = "AP",
        };

        using var process = await options.RunBrowserProcess(exe);
        process.WaitForExit();
        // The captured value is put back into this process's environment, as the child would find
        // it.
        Environment.SetEnvironmentVariable(Options.HandOverVariable, File.ReadAllText(output));
        var read = Options.ParseAndLoad(new[] { File.ReadAllText(output + ".arg") });

        Assert.True(read.ChildProcess);
        // ParseAndLoad removes the variable once it has read it.
        Assert.Null(Environment.GetEnvironmentVariable(Options.HandOverVariable));
        // The launch URL is the only argument on the command line; everything else travels in the
        // variable.
        Assert.Equal("https://start.example/", File.ReadAllText(output + ".arg"));
        Assert.Equal(("T1", "og.example", 8443), (read.TenantCode, read.ConnectionInfo.Server, read.ConnectionInfo.Port));
        Assert.Equal(("u", "p"), (read.ProxyInfo.UserName, read.ProxyInfo.Password));
        Assert.Equal(("https://home.example/", "Yamada", "key", "AP"), (read.HomeUrl, read.UserInfo.Surname, read.RSAKey, read.ApId));
    }

    [Fact]
    public void ParseAndLoad_ReadsTheLoginProgramsCommandLine()
    {
        // The "ssg+" prefix is stripped from the launch URL. A ProxyInfo exists even though no
        // proxy was given.
        var options = Options.ParseAndLoad(new[] { "--debug", "--reset-tenant", "--common-service", "http://resolver", "ssg+https://a.example/x" });

        Assert.False(options.ChildProcess);
        Assert.True(options.IsDebugMode && options.ResetTenant);
        Assert.False(options.ShowError || options.IgnoreUpdaterTenant);
        Assert.Equal("http://resolver", options.CommonServiceUrl);
        Assert.Equal("https://a.example/x", options.LaunchUrl);
        Assert.NotNull(options.ProxyInfo);
        Assert.False(options.HasTenantCode);

        // Both an unknown switch and a bare --browser are rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => Options.ParseAndLoad(new[] { "--nothing" }));
        Assert.Throws<ArgumentException>(() => Options.ParseAndLoad(new[] { "--browser" }));
    }

    [Fact]
    public void ConnectionInfo_From_TakesTheResolvedServer()
    {
        var info = new ConnectionInfo { TenantCode = "T1" };
        Assert.True(info.IsFQDNSEmpty);

        info.From(new global::CsCore.Contract.OneGateServerInfo { Fqdns = new[] { "og.example", "og2.example" }, Port = 8080, Scheme = "http" });

        // Only the first FQDN becomes Server, while the tenant code given earlier is kept.
        Assert.Equal(("T1", "og.example", 8080), (info.TenantCode, info.Server, info.Port));
        Assert.False(info.IsFQDNSEmpty);
        Assert.Equal("http://og.example:8080", info.BaseUrl);
    }

    [Fact]
    public void BrowserExitCodes_TwoToFiveAreForcedLogouts()
    {
        // The range covers -1 to 6, and only 2, 3, 4 and 5 are forced logouts.
        Assert.Equal(new[] { 2, 3, 4, 5 }, Enumerable.Range(-1, 8).Where(BrowserProcessExitCode.IsForcedLogout));
    }

    [Fact]
    public void IsSslCerticateError_MatchesNginxClientCertificateRejection()
    {
        // Only the "The SSL certificate error" page matches. The "No required SSL certificate was
        // sent" page and null do not.
        Assert.True(Util.IsSslCerticateError("<html><center><h1>400 Bad Request</h1></center><center>The SSL certificate error</center></html>"));
        Assert.False(Util.IsSslCerticateError("<center>No required SSL certificate was sent</center>"));
        Assert.False(Util.IsSslCerticateError(null));
    }
}
