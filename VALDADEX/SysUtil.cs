/*
 * Static helpers used across the app: bringing a window to the front, telling a URL from a search
 * keyword, counting and cutting text by Shift_JIS bytes, AES string encryption, SHA-256 hashing,
 * visual tree searches, favicon cache lookup and clipboard calls. The static constructor registers
 * the code-page encodings before any member runs, which the byte helpers need. The clipboard calls
 * share one retry loop that absorbs COMException and returns a default value once retries run out.
 * DeleteDirectory logs its errors instead of throwing them.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace VALDADEX
{
    /// <summary>
    /// アプリケーション共通のユーティリティ
    /// </summary>
    public static class SysUtil
    {
        static SysUtil()
        {
            // Without this provider the Shift_JIS lookup in ByteCountEncoding fails, because .NET
            // Core ships only a few encodings by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>バイト数は Shift_JIS で数える</summary>
        private static Encoding ByteCountEncoding => Encoding.GetEncoding(932);

        /// <summary>
        /// 最小化されていれば元に戻し、前面に出す
        /// </summary>
        public static void ActiveWindow(IntPtr hwnd)
        {
            if (Win32.IsIconic(hwnd))
            {
                Win32.ShowWindow(hwnd, (int)SW.RESTORE);
            }
            Win32.SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// 入力がそのまま開けるURL（スキームのある絶対URL）なら true。そうでなければ result は検索キーワード。
        /// </summary>
        public static bool CheckUrl(string input, out string result)
        {
            result = (input ?? string.Empty).Trim();
            // Accepts absolute URIs that are files, about: or edge: pages, or have a host; e.g.
            // "example.com" has no scheme, is not absolute, and comes back false as a search
            // keyword.
            if (Uri.TryCreate(result, UriKind.Absolute, out var uri)
                && (uri.IsFile || uri.Scheme == "about" || uri.Scheme == "edge" || !string.IsNullOrEmpty(uri.Host)))
            {
                result = uri.IsFile ? uri.AbsoluteUri : result;
                return true;
            }
            return false;
        }

        public static string ComputeFileHash(string path)
        {
            using var stream = File.OpenRead(path);
            // The SHA-256 digest comes back as 64 uppercase hex characters.
            return Convert.ToHexString(SHA256.HashData(stream));
        }

        public static long GetByteLength(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : ByteCountEncoding.GetByteCount(text);
        }

        /// <summary>maxBytes バイトに収まるところまでで切る（文字の途中では切らない）</summary>
        public static string CutByteLength(string text, long maxBytes)
        {
            var builder = new StringBuilder();
            long total = 0;
            foreach (var element in EnumerateTextElements(text))
            {
                // Each text element, such as a surrogate pair, is counted whole; with maxBytes 3
                // and "aあb", a gives 1, あ brings the total to 3, b makes 4 and stops, giving "aあ".
                total += ByteCountEncoding.GetByteCount(element);
                if (total > maxBytes)
                {
                    break;
                }
                builder.Append(element);
            }
            return builder.ToString();
        }

        public static string CutCharLength(string text, int maxChars)
        {
            // Counts UTF-16 chars, not text elements or bytes; a null text throws.
            return text.Length <= maxChars ? text : text.Substring(0, maxChars);
        }

        private static IEnumerable<string> EnumerateTextElements(string text)
        {
            var enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(text ?? string.Empty);
            while (enumerator.MoveNext())
            {
                yield return enumerator.GetTextElement();
            }
        }

        /// <summary>
        /// AES で暗号化し、IV を先頭に付けて Base64 にする
        /// </summary>
        public static string EncryptString(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            using var aes = Aes.Create();
            // The key string is hashed to 32 bytes, so a key of any length becomes an AES-256 key.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            // Aes.Create makes a fresh random IV, so the same text encrypts differently on each
            // call; CBC here uses PKCS7 padding.
            var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            // Output layout is the 16-byte IV followed by the ciphertext, which DecryptString
            // splits apart again.
            return Convert.ToBase64String(aes.IV.Concat(encrypted).ToArray());
        }

        public static string DecryptString(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            var data = Convert.FromBase64String(text);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            // The first 16 bytes are the IV and the rest the ciphertext; a key other than the one
            // used by EncryptString throws or gives other text.
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        public static void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Deletes recursively; errors such as a locked file are logged and not
                    // rethrown.
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                CsCore.Logger.Instance.WriteErrorLog(e.ToString());
            }
        }

        /// <summary>ビジュアルツリーで最初に見つかった T</summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : class
        {
            return parent.Descendants<T>().FirstOrDefault();
        }

        /// <summary>ビジュアルツリーの子孫のうち T のもの</summary>
        public static IEnumerable<T> Descendants<T>(this DependencyObject parent) where T : class
        {
            // Only visual and 3D visual nodes are walked, since VisualTreeHelper throws on other
            // objects.
            if (parent is not Visual && parent is not System.Windows.Media.Media3D.Visual3D)
            {
                yield break;
            }
            // Depth-first pre-order: each child is yielded before its own descendants.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (var descendant in child.Descendants<T>())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// URL のファビコンのキャッシュファイル（dir\&lt;ホスト名&gt;.png、byHost でなければ URL のハッシュ）があれば true
        /// </summary>
        public static bool IsExistsUrlIconFile(string dir, string url, out string filePath, bool byHost)
        {
            filePath = null;
            if (string.IsNullOrEmpty(dir) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return false;
            }
            // With byHost one file serves every page of a host; otherwise the name is the SHA-256
            // hex of the full URL, one file per page.
            var name = byHost ? uri.Host : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(uri.AbsoluteUri)));
            filePath = Path.Combine(dir, name + ".png");
            return File.Exists(filePath);
        }

        public static bool TryContainsTextFromClipboad(int retry)
        {
            return Retry(retry, Clipboard.ContainsText);
        }

        public static string TryGetTextFromClipboad(int retry)
        {
            return Retry(retry, Clipboard.GetText);
        }

        public static bool TrySetObjectToClipboad(object data, int retry)
        {
            return Retry(retry, () =>
            {
                Clipboard.SetDataObject(data, true);
                return true;
            });
        }

        /// <summary>クリップボードは他のプロセスが開いていると失敗するので、少し待って再試行する</summary>
        private static T Retry<T>(int retry, Func<T> action)
        {
            // Makes retry + 1 attempts in all, sleeping 50 ms after each COMException; e.g. retry
            // 5 gives 6 attempts, then default (false or null). Other exceptions propagate.
            for (var i = 0; ; i++)
            {
                try
                {
                    return action();
                }
                catch (COMException) when (i < retry)
                {
                    Thread.Sleep(50);
                }
                catch (COMException)
                {
                    return default;
                }
            }
        }
    }
}
