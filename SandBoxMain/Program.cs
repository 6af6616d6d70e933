using System.IO;
using System.Windows;
using CsCore;

namespace SandBoxMain;

/// <summary>
/// The login program: reads its options, sets the logger up and runs the login window.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Options options;
        Exception? error = null;
        try
        {
            options = Options.ParseAndLoad(args);
        }
        catch (Exception ex)
        {
            // 起動エラーはエラー画面で表示する
            error = ex;
            options = new Options();
        }

        Logger.logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvora", "SecureBrowser Pro", "Log");
        Logger.logFile = "SandBoxMain.log";
        Logger.maxLogAge = 60;
        CommonServiceAPI.ServiceUrl = options.CommonServiceUrl;

        global::OneGateLoginView.Main.ConfigureService(options, error);

        // MainWindow shuts the program down once its Closed command has deactivated the sandbox.
        var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        app.Run(new global::OneGateLoginView.View.MainWindow());
    }
}
