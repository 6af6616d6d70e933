using System.Diagnostics;
using System.IO.Pipes;
using System.Text;

namespace CsCore
{
    /// <summary>
    /// The client of the running browser's pipe: the browser reads UTF-16 text until the client closes.
    /// </summary>
    public static class BrowserProcessUtil
    {
        public const string PipeName = "SSB2Pipe-08B18B2C-26CC-4F8F-8D6A-4B1C3FCC4DD0";
        public const string ServiceRestartedMessage = "WrappingBoxServiceRestarted";
        private const string BrowserProcessName = "SecureBrowser";

        /// <summary>Hands the launch argument (a URL, ssg+ allowed) to the running browser.</summary>
        public static void SendUrl(string[] args)
        {
            if (args == null || args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                return;
            }
            Send(args[0]);
        }

        /// <summary>Tells the browser that the sandbox service restarted, so it quits at once.</summary>
        public static void SendServiceRestarted()
        {
            Send(ServiceRestartedMessage);
        }

        /// <summary>Lets the running browser bring its window to the front.</summary>
        public static void Activate()
        {
            foreach (var process in Process.GetProcessesByName(BrowserProcessName))
            {
                using (process)
                {
                    if (process.Id != Environment.ProcessId)
                    {
                        NativeMethods.AllowSetForegroundWindow(process.Id);
                    }
                }
            }
        }

        private static void Send(string text)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
                pipe.Connect(3000);
                var bytes = Encoding.Unicode.GetBytes(text);
                pipe.Write(bytes, 0, bytes.Length);
                pipe.Flush();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteErrorLog("Failed to send to the browser: {0}", ex.Message);
            }
        }
    }
}
