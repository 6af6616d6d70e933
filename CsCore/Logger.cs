using System.Globalization;
using System.Text;

namespace CsCore
{
    /// <summary>
    /// Thread-safe file logger. Lines go to &lt;logDir&gt;\&lt;yyyyMMdd&gt;\&lt;logFile&gt;; the static fields are set
    /// by the program before the first write.
    /// </summary>
    public sealed class Logger
    {
        public static string logDir = Path.Combine(AppContext.BaseDirectory, "Log");
        public static string logFile = "CsCore.log";
        /// <summary>Days a dated log folder is kept; 0 or less keeps them all.</summary>
        public static int maxLogAge = 0;
        /// <summary>Lines held in memory before they are written out.</summary>
        public static int queueSize = 1;
        public static bool isOutLog = true;

        public static Logger Instance { get; } = new Logger();

        private readonly object lockObject = new object();
        private readonly List<string> queue = new List<string>();
        private string cleanedDay;

        private Logger()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush();
        }

        public void WriteDebugLog(string format, params object[] args) => Write("DEBUG", format, args);

        public void WriteInfoLog(string format, params object[] args) => Write("INFO", format, args);

        public void WriteWarnLog(string format, params object[] args) => Write("WARN", format, args);

        public void WriteErrorLog(string format, params object[] args) => Write("ERROR", format, args);

        private void Write(string level, string format, object[] args)
        {
            try
            {
                if (!isOutLog)
                {
                    return;
                }
                string message = format ?? string.Empty;
                if (args != null && args.Length > 0)
                {
                    try
                    {
                        message = string.Format(CultureInfo.InvariantCulture, message, args);
                    }
                    catch (FormatException)
                    {
                        message = message + " " + string.Join(", ", args);
                    }
                }
                var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] [{2}] {3}",
                    DateTime.Now, level, Environment.CurrentManagedThreadId, message);
                lock (lockObject)
                {
                    queue.Add(line);
                    if (queue.Count >= Math.Max(queueSize, 1))
                    {
                        Flush();
                    }
                }
            }
            catch
            {
                // ログ出力の失敗で呼び出し元を止めない
            }
        }

        private void Flush()
        {
            try
            {
                lock (lockObject)
                {
                    if (queue.Count == 0 || !isOutLog)
                    {
                        return;
                    }
                    var day = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    var dir = Path.Combine(logDir, day);
                    Directory.CreateDirectory(dir);
                    File.AppendAllLines(Path.Combine(dir, logFile), queue, Encoding.UTF8);
                    queue.Clear();
                    if (cleanedDay != day)
                    {
                        cleanedDay = day;
                        DeleteOldLogs();
                    }
                }
            }
            catch
            {
            }
        }

        private static void DeleteOldLogs()
        {
            if (maxLogAge <= 0)
            {
                return;
            }
            var limit = DateTime.Now.Date.AddDays(-maxLogAge);
            foreach (var dir in Directory.GetDirectories(logDir))
            {
                if (DateTime.TryParseExact(Path.GetFileName(dir), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    && date < limit)
                {
                    try { Directory.Delete(dir, true); } catch { }
                }
            }
        }
    }
}
