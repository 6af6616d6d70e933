/*
 * Checks tenant resolution, URL classification and the sign-in and auto-login handshake of the
 * OneGate API classes against the server that StandInServerTest exposes through its server field.
 * Resolve builds a ConnectionInfo from CommonServiceAPI, and SignIn posts the login form and
 * returns the session cookie. AutoLogin replays what the browser does with an ApId. A signed-in
 * OneGateWebAPI hands its state to a second instance through ToOptions and InitializeFromOptions,
 * and that instance must answer the server's challenge.
 */
using System.Net;
using CsCore;
using Xunit;

namespace Tests.CsCore;

public class OneGateTests : StandInServerTest
{

    [Fact]
    public async Task Resolve_GivesTheTenantsServer_OrTenantIsNotExists()
    {
        var api = new CommonServiceAPI();
        var info = await api.Resolve("DEMO", _ => throw new InvalidOperationException("no proxy here"));

        Assert.Equal("DEMO", info.TenantCode);
        // The first FQDN, port and scheme of the result must rebuild the server's own BaseUrl, so
        // the resolved info points at the server under test.
        Assert.Equal(server.BaseUrl, new ConnectionInfo { Server = info.Fqdns[0], Port = info.Port, Scheme = info.Scheme }.BaseUrl);
        Assert.NotNull(api.GetProxyInfo());

        // An unknown tenant surfaces as an outer exception that wraps TenantIsNotExistsException
        // and carries the localized resource text as its message.
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => api.Resolve("NOSUCH", _ => { }));
        Assert.IsType<TenantIsNotExistsException>(ex.InnerException);
        Assert.Equal(global::CsCore.Properties.Resources.RsStrMsgTenantIsNotExists, ex.Message);
    }

    [Fact]
    public void UrlRules_ClassifyOnlyTheTenantsServer()
    {
        using var api = new OneGateWebAPI { ConnectionInfo = new ConnectionInfo { Server = "og.example", Port = 443 } };

        Assert.Equal("https://og.example/login", api.UrlLogin);
        Assert.Equal("https://og.example/favicon.ico", api.FaviConUrl);
        Assert.Equal("http://og.example:8443", new ConnectionInfo { Server = "og.example", Port = 8443, Scheme = "http" }.BaseUrl);
        Assert.True(api.IsLoginUrl("https://og.example/login?next=1"));
        // The host match ignores case and a trailing slash, and a query string does not break the
        // match.
        Assert.True(api.IsTopUrl("https://OG.example/top/"));
        Assert.True(api.IsPortalUrl("https://og.example/portal"));
        Assert.True(api.IsLoggedinUrl("https://og.example/loggedin"));
        Assert.True(api.IsChallengeUrl("https://og.example/ssb/challenge?apid=1"));
        Assert.True(api.IsAutoAuth("https://og.example/ssb/autoauth"));
        Assert.False(api.IsPortalUrl("https://og.example/login"));
        Assert.True(api.IsOneGate("https://og.example/portal"));
        // A different port or host is not OneGate, and neither is any URL for an API without a
        // ConnectionInfo.
        Assert.False(api.IsOneGate("https://og.example:8443/login"));
        Assert.False(api.IsOneGate("https://other.example/login"));
        Assert.False(api.IsLoginUrl(null));
        Assert.False(new OneGateWebAPI().IsOneGate("https://og.example/"));
    }

    [Fact]
    public async Task SignIn_RegistersThisPc_AndTheBrowserSignsInAgainWithIt()
    {
        var connection = await Resolve("DEMO");
        using var login = new OneGateWebAPI { ConnectionInfo = connection };
        // Activate is given the "name=value" session cookie that the login form returned.
        await login.Activate(await SignIn("user1", "password1"));

        Assert.True(login.IsLoggedOn);
        // The arguments are the launch URL, the home URL and the cache directory. The next asserts
        // show where the first and last end up.
        var options = login.ToOptions("https://start.example/", server.BaseUrl + "/portal", "/cache");
        Assert.True(options.ChildProcess);
        Assert.Equal(("https://start.example/", "/cache", "Yamada"), (options.LaunchUrl, options.CacheDir, options.UserInfo.Surname));
        Assert.Same(connection, options.ConnectionInfo);
        // The ApId handed to the browser must be the one stored for tenant DEMO and user E0001,
        // and the tenant's connection must be saved as well.
        Assert.Equal(options.ApId, new SettingDatabase().GetApId("DEMO", "E0001"));
        Assert.Equal("DEMO", new SettingDatabase().GetConnectionInfo(true).TenantCode);

        using var browser = new OneGateWebAPI();
        browser.InitializeFromOptions(options, null);
        // A 302 Found means the server accepted the answer to its challenge.
        Assert.Equal(HttpStatusCode.Found, (await AutoLogin(browser, options.ApId)).StatusCode);

        using var again = new OneGateWebAPI { ConnectionInfo = connection };
        await again.Activate(await SignIn("user1", "password1"));
        // A second sign-in on this PC yields the same ApId, so the registration is reused, not
        // repeated.
        Assert.Equal(options.ApId, again.ToOptions(null, null, null).ApId);
    }

    [Fact]
    public async Task AutoLogin_Refusals_GiveTheBrowsersExitCode()
    {
        // The NOLICENSE tenant lets the user sign in but refuses the later auto-login.
        using var login = new OneGateWebAPI { ConnectionInfo = await Resolve("NOLICENSE") };
        await login.Activate(await SignIn("user3", "password3"));
        var options = login.ToOptions(null, null, null);
        using var browser = new OneGateWebAPI();
        browser.InitializeFromOptions(options, null);

        var response = await AutoLogin(browser, options.ApId);
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        // The refusal's error header maps to exit code 4. Answering a challenge on a fresh API
        // gives 5, and the "certificate" reason gives 3.
        Assert.Equal(4, OneGateWebAPI.AutoLoginFailed(response.Headers.GetValues(OneGateWebAPI.ErrorHeader).Single()).ExitCode);
        Assert.Equal(5, Assert.Throws<OneGateAutoLoginFailedException>(() => new OneGateWebAPI().AnswerChallenge("x")).ExitCode);
        Assert.Equal(3, OneGateWebAPI.AutoLoginFailed("certificate").ExitCode);
    }

    private async Task<ConnectionInfo> Resolve(string tenant)
    {
        var connection = new ConnectionInfo { TenantCode = tenant };
        connection.From(await new CommonServiceAPI().Resolve(tenant, _ => { }));
        return connection;
    }

    private async Task<string> SignIn(string user, string password)
    {
        // Redirects are off so the 302 Location can be checked. Cookies are off so Set-Cookie can
        // be read by hand.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        var response = await client.PostAsync(server.BaseUrl + "/login",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["userid"] = user, ["password"] = password }));
        Assert.Equal("/top", response.Headers.Location?.ToString());
        // Keeps only the part before the first ';'. For example, "sid=abc; Path=/" becomes
        // "sid=abc".
        return response.Headers.GetValues("Set-Cookie").Single().Split(';')[0];
    }

    /// <summary>What the browser's WebView2 does: a portal request carrying the ApId, then the challenge's answer.</summary>
    private async Task<HttpResponseMessage> AutoLogin(OneGateWebAPI browser, string apId)
    {
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        var portal = new HttpRequestMessage(HttpMethod.Get, server.BaseUrl + "/portal");
        portal.Headers.Add(OneGateWebAPI.ApIdHeader, apId);
        // The Location header is relative, so it is prefixed with the server's BaseUrl before the
        // URL check.
        var challengeUrl = server.BaseUrl + (await client.SendAsync(portal)).Headers.Location;
        Assert.True(browser.IsChallengeUrl(challengeUrl));
        var challenge = (await client.GetAsync(challengeUrl)).Headers.GetValues(OneGateWebAPI.ChallengeHeader).Single();
        var answerUrl = browser.AnswerChallenge(challenge);
        Assert.True(browser.IsAutoAuth(answerUrl));
        return await client.GetAsync(answerUrl);
    }
}
