/*
 * Checks the named pipe traffic in both directions. A NamedPipeServer answers NUL-terminated
 * UTF-16 requests with whatever its handler returns. BrowserProcessUtil writes its messages to the
 * pipe that a browser would host, which the test opens itself and reads to the end.
 */
using System.IO.Pipes;
using System.Text;
using CsCore;
using Xunit;

namespace Tests.CsCore;

public class PipeTests
{
    [Fact]
    public void NamedPipeServer_AnswersWithItsHandlersReply()
    {
        var name = "test-" + Guid.NewGuid().ToString("N");
        // The encoding is UTF-16 little-endian without a byte order mark. Both the server and Ask
        // use the same encoding, so the bytes agree.
        var encoding = new UnicodeEncoding(false, false);
        var server = new NamedPipeServer(name, encoding, request => request == "HookIFileSaveDialog::Show" ? @"C:\saved.txt" : "PassThru");
        // Start is run on a pool thread and not awaited, so the requests below are served while it
        // runs.
        _ = Task.Run(server.Start);

        Assert.Equal(@"C:\saved.txt", Ask(name, encoding, "HookIFileSaveDialog::Show"));
        Assert.Equal("PassThru", Ask(name, encoding, "Other"));
    }

    private static string Ask(string name, Encoding encoding, string request)
    {
        using var client = new NamedPipeClientStream(".", name, PipeDirection.InOut);
        client.Connect(5000);
        // The request is sent with a terminating NUL character.
        var bytes = encoding.GetBytes(request + "\0");
        client.Write(bytes, 0, bytes.Length);
        return NamedPipeServer.ReadMessage(client, encoding);
    }

    [Fact]
    public async Task BrowserProcessUtil_ReachesTheBrowsersPipe()
    {
        var received = ListenOnceAsBrowser();
        BrowserProcessUtil.SendServiceRestarted();
        Assert.Equal("WrappingBoxServiceRestarted", await received);

        received = ListenOnceAsBrowser();
        BrowserProcessUtil.SendUrl(new[] { "ssg+https://a.example/" });
        Assert.Equal("ssg+https://a.example/", await received);
    }

    /// <summary>Reads as the browser's AppManager does: UTF-16 text until the client closes.</summary>
    private static Task<string> ListenOnceAsBrowser()
    {
        // Only one instance is allowed, in byte mode, and it is named like the browser's pipe so
        // BrowserProcessUtil connects to it.
        var pipe = new NamedPipeServerStream(BrowserProcessUtil.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
        return Task.Run(() =>
        {
            using (pipe)
            {
                pipe.WaitForConnection();
                using var reader = new StreamReader(pipe, Encoding.Unicode);
                // ReadToEnd returns only after the client closes its end, so each sent message
                // must close the pipe.
                return reader.ReadToEnd();
            }
        });
    }
}
