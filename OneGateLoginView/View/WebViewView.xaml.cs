/*
 * Hosts a WebView2 browser that runs a login flow. On load it asks the view model to resolve a
 * host name, then creates a WebView2 environment in the configured cache folder. Once the core is
 * ready, it binds Source, restricts browser settings, wires the request, response, authentication
 * and certificate handlers, and navigates to the login or launch URL. Navigation events decide
 * when to reveal the web view, when to report errors and when to auto-fill stored credentials. The
 * navitation_id_when_top field links NavigationStarting to NavigationCompleted, so the view
 * model's OnLoggedin runs for the portal page reached from the top page. A Webview2DiposeMessage
 * from the messenger tears the control down.
 */
using CommunityToolkit.Mvvm.Messaging;
using CsCore;
using Microsoft.Web.WebView2.Core;
using OneGateLoginView.Services;
using OneGateLoginView.ViewModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace OneGateLoginView.View;
/// <summary>
/// WebViewView.xaml の相互作用ロジック
/// </summary>
public partial class WebViewView : UserControl,IRecipient<Webview2DiposeMessage>
{
    public WebViewView()
    {
        InitializeComponent();
        Loaded += WebViewView_Loaded;
        Unloaded += WebViewView_Unloaded;

        // RegisterAll subscribes this instance for every IRecipient interface it implements, here
        // only Webview2DiposeMessage. The default WeakReferenceMessenger holds the view weakly, so
        // registration alone does not keep it alive.
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    private void WebViewView_Unloaded(object sender, RoutedEventArgs e)
    {
        Logger.Instance.WriteDebugLog("WebViewView_Unloaded");
    }

    /// <summary>
    /// Holds the NavigationId of a top-URL navigation that started before logon; 0 means none is
    /// pending. NavigationCompleted compares against it, so only that same navigation ending on a
    /// portal URL triggers OnLoggedin, and it resets the field to 0 afterwards.
    /// </summary>
    ulong navitation_id_when_top = 0;
    private WebViewViewModel ViewModel { get; set; }

    private async void WebViewView_Loaded(object sender, RoutedEventArgs e)
    {
        Logger.Instance.WriteDebugLog("WebViewView_Loaded");
        // Every handler below dereferences ViewModel, so it is taken from DataContext before
        // anything else runs.
        ViewModel = DataContext as WebViewViewModel;

        try
        {
            // If resolution fails, the WebView2 environment is never created, so the browser stays
            // empty and only the error is shown.
            await ViewModel.ResolveFqdnIfNeed();
        }
        catch(Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
            ViewModel.ShowError(Properties.Resources.RsStrTitleErrOneGateAuth, ex.Message);
            return;
        }

        // Not awaited: InitializeAsync is async void and reports its own failures through
        // ShowError and the log.
        InitializeAsync();
    }

    private async void InitializeAsync()
    {
        Logger.Instance.WriteDebugLog("InitializeAsync");
        try
        {
            // Loaded can fire more than once for the same control; this guard keeps handlers from
            // being attached twice and the environment from being recreated.
            if (WebViewer.IsInitialized && WebViewer.CoreWebView2 != null)
            {
                return;
            }
            // Handlers are attached before EnsureCoreWebView2Async so the completion event cannot
            // be missed.
            WebViewer.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            WebViewer.NavigationStarting += WebView_NavigationStarting;
            WebViewer.NavigationCompleted += WebView_NavigationCompleted;

            // A null browser folder uses the installed runtime. Cookies and cache live in the user
            // data folder Options.CacheDir, and with InPrivate off (next lines) they persist on
            // disk between runs.
            var environment = await CoreWebView2Environment.CreateAsync(null, ViewModel.Options.CacheDir);

            var options = environment.CreateCoreWebView2ControllerOptions();
            options.IsInPrivateModeEnabled = false;
            // Setup continues in WebView_CoreWebView2InitializationCompleted once the core is
            // ready.
            await WebViewer.EnsureCoreWebView2Async(environment, options);
        }
        catch (Exception ex)
        {
            // Catches failures creating the environment or the controller; the user sees the
            // initialize-error text plus the exception message.
            ViewModel.ShowError(Properties.Resources.RsStrTitleErrOneGateAuth, Properties.Resources.RsStrMsgErrInitialize + " " + ex.Message);
            Logger.Instance.WriteDebugLog(Properties.Resources.RsStrMsgErrInitialize);
            Logger.Instance.WriteErrorLog(ex.ToString());
        }
    }

    private void SetBinding()
    {
        // Two-way binding to the view model's Source: navigations update it and setting it
        // navigates. A null or unresolvable value falls back to about:blank.
        var binding = new Binding("Source")
        {
            Source = ViewModel,
            FallbackValue = "about:blank",
            TargetNullValue = "about:blank",
            Mode = BindingMode.TwoWay
        };
        WebViewer.SetBinding(Microsoft.Web.WebView2.Wpf.WebView2.SourceProperty, binding);
    }

    private void InitCoreWebVew2(CoreWebView2 coreWebView2)
    {
        // Autofill, password saving, the status bar, context menus, accelerator keys, script
        // dialogs, host objects and web messages are all switched off for the embedded login page.
        coreWebView2.Settings.IsPasswordAutosaveEnabled = false;
        coreWebView2.Settings.IsGeneralAutofillEnabled = false;
        coreWebView2.Settings.IsStatusBarEnabled = false;
        coreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        WebViewer.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
        coreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
        coreWebView2.Settings.AreHostObjectsAllowed = false;
        coreWebView2.Settings.IsWebMessageEnabled = false;
      
        // WebResourceRequested only fires for URLs matching filters, so which requests reach
        // CoreWebView2_WebResourceRequested is decided by the filters added here.
        ViewModel.OneGateAPI.AddWebResourceRequestedFilter(coreWebView2);
        coreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
        coreWebView2.ClientCertificateRequested += WebView_ClientCertificateRequested;
        coreWebView2.Settings.AreDevToolsEnabled = ViewModel.Options.IsDebugMode;
        coreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
        coreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
        coreWebView2.BasicAuthenticationRequested += CoreWebView2_BasicAuthenticationRequested;

        if (ViewModel.Options.IsDebugMode)
        {
            // A failure to open DevTools is ignored, since it only matters in debug mode.
            try
            {
                Logger.Instance.WriteDebugLog("OpenDevToolsWindow");
                coreWebView2.OpenDevToolsWindow();
            }
            catch
            {
            }
        }
    }

    private void CoreWebView2_BasicAuthenticationRequested(object sender, CoreWebView2BasicAuthenticationRequestedEventArgs e)
    {
        // Handling of the credentials is left to OneGateAPI. When its callback reports
        // cancelledOrEmpty as true, the proxy-authentication-required error is shown; otherwise
        // nothing else happens here.
        ViewModel.OneGateAPI.HandleBasicAuthenticationRequestedForLogonProcess(e, (bool cancelledOrEmpty) =>
        {
            if(cancelledOrEmpty)
            {
                ViewModel.ShowError(Properties.Resources.RsStrTitleErrOneGateAuth, Properties.Resources.RsStrHttpErrValidProxyAuthenticationRequired);
            }
        });
    }

    private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        Logger.Instance.WriteDebugLog("IsSuccess:{0}", e.IsSuccess);
        // On failure nothing is bound or wired and no navigation starts; only the
        // InitializationException message is reported.
        if (!e.IsSuccess)
        {
            ViewModel.ShowError(
                Properties.Resources.RsStrTitleErrOneGateAuth,
                Properties.Resources.RsStrMsgErrInitialize + " " + e.InitializationException.Message);
            Logger.Instance.WriteDebugLog(Properties.Resources.RsStrMsgErrInitialize + " " + e.InitializationException.Message);
            return;
        }

        try
        {
            // The order matters: binding first, then settings and handlers, and navigation last,
            // so the first request already passes through the filters and handlers.
            SetBinding();
            InitCoreWebVew2(WebViewer.CoreWebView2);
            // Task.Run followed by Dispatcher.Invoke runs BrowseLaunchUrl on the UI thread, but
            // only after this handler has returned and freed that thread.
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                  
                    BrowseLaunchUrl();
                });
            });
        }
        catch(Exception ex)
        {
            ViewModel.ShowError( Properties.Resources.RsStrTitleErrOneGateAuth, Properties.Resources.RsStrMsgErrInitialize + " " + ex.Message);
            Logger.Instance.WriteDebugLog(Properties.Resources.RsStrMsgErrInitialize);
            Logger.Instance.WriteErrorLog(ex.ToString());
        }
    }

    private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        Logger.Instance.WriteDebugLog("NewWindowRequested:"+e.Uri);
        // Marking the request handled stops a popup window; its URI is loaded in this same view
        // instead.
        e.Handled = true;
        WebViewer.CoreWebView2.Navigate(e.Uri);
    }


    private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs args)
    {
        Logger.Instance.WriteDebugLog("WebResourceRequested:"+args.Request.Uri);
        try
        {
            // A failure while modifying headers is only logged; the request still proceeds
            // unmodified.
            ViewModel.OneGateAPI.ModifyHeader(args);

        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
        }

        // A request for FaviConUrl is answered locally with a small 404 HTML page instead of being
        // fetched.
        if (args.Request.Uri == ViewModel.OneGateAPI.FaviConUrl)
        {
            var content = new MemoryStream(Encoding.UTF8.GetBytes("<html><body>404</body></html>"));
            var response = WebViewer.CoreWebView2.Environment.CreateWebResourceResponse(content, 404, "Not Found", "Content-Type: text/html");
            args.Response = response;
        }
    }

    private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
    {
        Logger.Instance.WriteDebugLog("WebResourceResponseReceived:" + e.Request.Method + " " + e.Response.StatusCode + " " + e.Request.Uri);
        // Integer division groups status codes: 302 / 100 = 3, so every 3xx response logs its
        // Location header. A missing header throws, and that exception is ignored.
        if (e.Response.StatusCode / 100 == 3)
        {
            try
            {
                Logger.Instance.WriteDebugLog(" Redirect URL:" + e.Response.Headers.GetHeader("Location"));
            }
            catch
            {
            }
        }
    }


    private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        Logger.Instance.WriteDebugLog("NavigationStarting:{0}", e.Uri);
        Logger.Instance.WriteDebugLog("IsRedirected:" + e.IsRedirected + " NavigationKind:" + e.NavigationKind + " IsUserInitiated:" + e.IsUserInitiated + " NavigationId:" + e.NavigationId);

        // Once logged on, top-page navigations are no longer tracked.
        if (ViewModel.OneGateAPI.IsLoggedOn)
        {
            return;
        }

        try
        {

            // Records the navigation id for a top-page URL and shows the activating progress text.
            // An exception here is swallowed and leaves the recorded id unchanged.
            if (ViewModel.OneGateAPI.IsTopUrl(e.Uri))
            {
                navitation_id_when_top = e.NavigationId;
                ViewModel.ShowProgress(Properties.Resources.RsStrMsgActivating);
            }
        }
        catch
        {
        }
    }


    private async Task ShowErrorWhenNotSuccess(CoreWebView2NavigationCompletedEventArgs e)
    {
        // Uses the control's current Source rather than a URI from the event arguments.
        var url = WebViewer.Source?.ToString();
        // Challenge and auto-auth pages render their own error HTML, so the page itself is
        // revealed instead of an error message.
        if (ViewModel.OneGateAPI.IsChallengeUrl(url) || ViewModel.OneGateAPI.IsAutoAuth(url))
        {
            Logger.Instance.WriteDebugLog("Show error html from response");
            ViewModel.ShowWebViewIfHidden();
            return;
        }

        // A login URL that fails with status Unknown and HTTP code 0 shows no message; a one-shot
        // timer reveals the web view after 10 seconds and stops itself on its first tick.
        if (ViewModel.OneGateAPI.IsLoginUrl(url) && e.WebErrorStatus == CoreWebView2WebErrorStatus.Unknown && e.HttpStatusCode == 0)
        {
            var timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, Dispatcher);
            timer.Interval = new TimeSpan(0, 0, 10);
            timer.Tick += delegate (object? o, EventArgs args)
            {
                ViewModel.ShowWebViewIfHidden();
                timer.Stop();
            };
            timer.Start();
            return;
        }

        // Failed pages outside IsOneGate are simply revealed as they are.
        if( !ViewModel.OneGateAPI.IsOneGate(url))
        {
            Logger.Instance.WriteDebugLog("Not OneGate:"+url);
            ViewModel.ShowWebViewIfHidden();
            return;
        }

        string? documentBody = null;
        try
        {
            // ExecuteScriptAsync returns the result JSON-encoded, so deserializing yields the raw
            // HTML text. Any failure, including a null core, leaves documentBody null.
            var json = await WebViewer.CoreWebView2?.ExecuteScriptAsync("document.body.outerHTML");
            documentBody = Newtonsoft.Json.JsonConvert.DeserializeObject(json)?.ToString();
        }
        catch
        {
        }

        var emptyCert = false;
        // Builds the message from the navigation status and the page body. When the out flag
        // emptyCert comes back true, the selected certificate is cleared before the error is
        // shown.
        var errMsg =  Utils.GetHttpErrorMessage(e, documentBody, ViewModel.OneGateAPI.MutuallyTrustedCertificatesIsEmpty, out emptyCert);
        if (emptyCert)
        {
            ViewModel.ClearSelectedCert();
        }

        Logger.Instance.WriteDebugLog(errMsg);
        ViewModel.ShowError(Properties.Resources.RsStrTitleErrOneGateAuth,errMsg);
  
    }

    private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        var url = WebViewer.Source?.ToString();
        Logger.Instance.WriteDebugLog("NavigationCompleted:{0}", url);
        Logger.Instance.WriteDebugLog(
            "IsSuccess:" + e.IsSuccess + " NavigationId:" + e.NavigationId +
            " IsSuccess:" + e.IsSuccess + " WebErrorStatus:" + e.WebErrorStatus
            + " HttpStatusCode:" + e.HttpStatusCode
            + " DocumentTitle:" + WebViewer.CoreWebView2?.DocumentTitle);

        // In child-process mode none of the login logic runs; every completed page is just
        // revealed.
        if(ViewModel.Options.ChildProcess)
        {
            ViewModel.ShowWebViewIfHidden();
            return;
        }

        if (!e.IsSuccess )
        {
            // 407 は ログイン処理中に発生するので無視して良い
            if (e.HttpStatusCode == 407)
            {
                return;
            }

            // A 407 returns earlier; any other failure goes through ShowErrorWhenNotSuccess.
            await ShowErrorWhenNotSuccess(e);
           
            return;
        }

        // The login page arriving means the proxy let it through, so proxy authentication is
        // marked succeeded. There is no return: the logged-in and portal checks below still run
        // for this URL.
        if (ViewModel.OneGateAPI.IsLoginUrl(url))
        {
            ViewModel.OneGateAPI.ProxyInfo.ProxyAuthenticationSucceeded = true;
            ViewModel.ShowWebViewIfHidden();
            await WebViewer.CoreWebView2.ExecuteScriptAsync("window.scroll({top:0});");
            await InputCredential();

            Keyboard.Focus(WebViewer);
        }

        if (ViewModel.OneGateAPI.IsLoggedinUrl(url))
        {
            Keyboard.Focus(WebViewer);

            return;
        }

        // Example: NavigationStarting recorded id 42 for the top URL. A completion with id 42 on a
        // portal URL calls OnLoggedin once and resets the field to 0, so a later completion cannot
        // fire it again. If already logged on, it returns without resetting.
        if ( navitation_id_when_top  == e.NavigationId && ViewModel.OneGateAPI.IsPortalUrl(url))
        {
            if (ViewModel.OneGateAPI.IsLoggedOn)
            {
                return;
            }
            navitation_id_when_top = 0;
            await ViewModel.OnLoggedin(WebViewer.CoreWebView2);
        }
    }

    private async Task InputCredential()
    {
        // Credentials are filled only when a credential object exists and its Inputed flag is set.
        var credential = ViewModel.Credential;
        if (credential == null)
        {
            return;
        }
        if (!credential.Inputed)
        {
            return;
        }

        Logger.Instance.WriteDebugLog("Input credential. username:" + credential.UserName);

        // After a one-second delay, the script fills the userid and password elements and then
        // clicks submit. It dispatches focus, key, input, blur and change events so page scripts
        // react as if the user had typed. Missing fields are skipped. JavaScriptStringEncode keeps
        // quotes in the values from ending the literal.
        string script = $@"
setTimeout(function(){{
    function input(el,value){{
        if(!el) return;
        fireEvent(el,'focus');
        el.value = value;
        fireEvent(el,'keydown');
        fireEvent(el,'keypress');
        fireEvent(el,'input');
        fireEvent(el,'keyup');
        fireEvent(el,'blur');
        fireEvent(el,'change');
    }}
    function fireEvent(el,eventName){{
        try{{
            let options = {{ 'bubbles': true, 'cancelable': true }};
            el.dispatchEvent(new Event(eventName, options));
        }}catch{{}}
    }}
    input(document.getElementById('userid'),'{System.Web.HttpUtility.JavaScriptStringEncode(credential.UserName)}');
    input(document.getElementById('password'),'{System.Web.HttpUtility.JavaScriptStringEncode(credential.Password)}');

    let submit = document.getElementById('submit');
    if(!submit) return;
    let options = {{ 'bubbles': true, 'cancelable': true }};
    submit.dispatchEvent(new MouseEvent('click', options));
    console.log('clicked by ssb');
}},1000);
";
        // The values are already embedded in script, so clearing the credential before running it
        // does not affect this submission.
        credential.Clear();
        await WebViewer.CoreWebView2.ExecuteScriptAsync(script);

    }

    private void BrowseLaunchUrl()
    {
        Logger.Instance.WriteDebugLog("BrowseOneGateAPI");
        // Child-process mode initializes the view model with the core and opens Options.LaunchUrl;
        // otherwise the login URL is opened.
        if (ViewModel.Options.ChildProcess)
        {
            ViewModel.Initialize(WebViewer.CoreWebView2);
            Browse(ViewModel.Options.LaunchUrl);
            return;
        }

        Browse(ViewModel.OneGateAPI.UrlLogin);
    }

    public void Browse(string url)
    {
        // Before the core exists, Browse does nothing and reports nothing.
        if (!WebViewer.IsInitialized || WebViewer.CoreWebView2 == null)
        {
            return;
        }
        try
        {
            // Parsing first means a malformed URL throws here and is shown as an error before any
            // navigation starts.
            var uri = new Uri(url);

            var request = WebViewer.CoreWebView2.Environment.CreateWebResourceRequest(url, "GET", null, null);
            WebViewer.CoreWebView2.NavigateWithWebResourceRequest(request);
        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
            ViewModel.ShowError(Properties.Resources.RsStrTitleErrOneGateAuth, ex.Message);
        }
    }
    public void Reload()
    {
        // Before the core exists, Reload does nothing.
        if (!WebViewer.IsInitialized || WebViewer.CoreWebView2 == null)
        {
            return;
        }


        Logger.Instance.WriteDebugLog("Reload");
        try
        {
            WebViewer.CoreWebView2.Reload();
        }
        catch(Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
            ViewModel.ShowError(Properties.Resources.RsStrTitleErrOneGateAuth, ex.Message);
        }
    }

    void WebView_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
    {
        try
        {
            // Certificate selection is left to OneGateAPI. Its exceptions are only logged, leaving
            // the event as that handler left it.
            ViewModel.OneGateAPI.HandleClientCertificateRequested(e);
        }
        catch (Exception ex)
        {
            Logger.Instance.WriteErrorLog(ex.ToString());
        }
    }

    void IRecipient<Webview2DiposeMessage>.Receive(Webview2DiposeMessage message)
    {
        // A message can arrive on any thread; Dispatcher.Invoke runs the disposal on the UI thread
        // and blocks the sender until it finishes.
        Dispatcher.Invoke(() =>
        {
            DisposeWebView();
        });
        
    }

    private void DisposeWebView()
    {
        Logger.Instance.WriteDebugLog("DisposeWebView");
        try
        {
            // Replacing the Source binding with an empty one detaches the control from the view
            // model before disposal. Each step has its own try, so a failure here does not skip
            // the Dispose call.
            WebViewer.SetBinding(Microsoft.Web.WebView2.Wpf.WebView2.SourceProperty,new Binding()) ;
        }
        catch { }

        try
        {
            WebViewer.Dispose();
            Logger.Instance.WriteDebugLog("Disposed");
        }
        catch { }
    }

    /// <summary>
    /// sandboxへメッセージを送信
    /// </summary>
    /// <returns></returns>
    public async Task<string> PostMessageToSandbox(string data)
    {
        // Serializing data to a JSON string literal passes quotes and newlines through intact as
        // one string argument. The page must define sandbox_onego.post, and the result comes back
        // JSON-encoded.
        return await WebViewer.ExecuteScriptAsync($"sandbox_onego.post({Newtonsoft.Json.JsonConvert.SerializeObject(data)});");
    }
}
