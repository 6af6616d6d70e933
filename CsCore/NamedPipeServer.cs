using System.IO.Pipes;
using System.Text;

namespace CsCore
{
    /// <summary>
    /// Answers requests on a named pipe, one connection at a time. A request and its reply are each
    /// one string in the server's encoding, ended by a NUL character (or by the end of the stream).
    /// </summary>
    public class NamedPipeServer
    {
        private readonly string pipeName;
        private readonly Encoding encoding;
        private readonly Func<string, string> handler;

        public NamedPipeServer(string pipeName, Encoding encoding, Func<string, string> handler)
        {
            this.pipeName = pipeName;
            this.encoding = encoding;
            this.handler = handler;
        }

        /// <summary>Blocks, serving connections until the process ends.</summary>
        public void Start()
        {
            var pipe = Create();
            while (true)
            {
                try
                {
                    pipe.WaitForConnection();
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteErrorLog("NamedPipeServer {0}: {1}", pipeName, ex.Message);
                    pipe.Dispose();
                    pipe = Create();
                    continue;
                }
                // The next instance listens before this one closes, so no client finds the name gone.
                var next = Create();
                try
                {
                    var request = ReadMessage(pipe, encoding);
                    var reply = handler(request) ?? string.Empty;
                    var bytes = encoding.GetBytes(reply + "\0");
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteErrorLog("NamedPipeServer {0}: {1}", pipeName, ex.Message);
                }
                finally
                {
                    pipe.Dispose();
                    pipe = next;
                }
            }
        }

        private NamedPipeServerStream Create()
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte);
        }

        /// <summary>Reads characters up to a NUL or the end of the stream.</summary>
        internal static string ReadMessage(Stream stream, Encoding encoding)
        {
            var decoder = encoding.GetDecoder();
            var text = new StringBuilder();
            var bytes = new byte[1];
            var chars = new char[2];
            while (stream.Read(bytes, 0, 1) == 1)
            {
                var count = decoder.GetChars(bytes, 0, 1, chars, 0);
                if (count > 0 && chars[0] == '\0')
                {
                    break;
                }
                text.Append(chars, 0, count);
            }
            return text.ToString();
        }
    }
}
