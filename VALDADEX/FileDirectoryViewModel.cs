/*
 * Display row for the file browser, with type text, size text and a shell icon derived from the
 * stored fields.
 */
using Prism.Mvvm;
using VALDADEX.NativeApi;

namespace VALDADEX
{
    /// <summary>
    /// ファイルブラウザの1行（フォルダー、ファイル、ZIP の中の項目）
    /// </summary>
    public class FileDirectoryViewModel : BindableBase
    {
        private ImageSource _icon;

        /// <summary>フルパス。ZIP の中の項目は書庫内のパス（"/" 区切り、フォルダーは "/" で終わる）</summary>
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
        /// <summary>ZIP の中の項目</summary>
        public bool IsZip { get; set; }
        /// <summary>ディスク上の ZIP ファイル</summary>
        public bool IsRootZipFile { get; set; }
        /// <summary>ZIP の中の項目を含む書庫のパス</summary>
        public string SouceFilePath { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }
        /// <summary>
        /// Extension without the dot, upper-cased: "report.pdf" gives "PDF"; folders give empty
        /// text.
        /// </summary>
        public string TypeName => IsDirectory ? "" : Path.GetExtension(FileName).TrimStart('.').ToUpperInvariant();
        /// <summary>
        /// Size in KB rounded up: 1 or 1024 bytes show "1 KB", 1025 bytes show "2 KB", 0 bytes show
        /// "0 KB".
        /// </summary>
        public string SizeText => IsDirectory ? "" : $"{(Size + 1023) / 1024:N0} KB";
        /// <summary>
        /// Fetched from the shell on first read and kept; a null result is fetched again on the
        /// next read.
        /// </summary>
        public ImageSource Icon => _icon ??= ShellIcon.GetIcon(FileName, IsDirectory);
    }
}
