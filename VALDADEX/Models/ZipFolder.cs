/*
 * Lists and extracts the entries of a ZIP archive as if it were a folder tree. List keeps the
 * entries under a path prefix and folds deeper entries into one folder row per first path segment;
 * Extract copies one entry, or a folder with everything under it, to a disk folder, with paths
 * relative to the item's parent. Each call opens and disposes the archive itself.
 */
using System.IO.Compression;

namespace VALDADEX.Models
{
    /// <summary>
    /// ZIP ファイルの中の1項目。FullName は "/" 区切りの書庫内パスで、フォルダーは "/" で終わる。
    /// </summary>
    public class ZipEntryModel
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public bool IsDirectory { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    public static class ZipFolder
    {
        /// <summary>
        /// 書庫内のフォルダー prefix（"" は書庫のルート、"a/b/" はその中）の直下の項目
        /// </summary>
        public static List<ZipEntryModel> List(string zipPath, string prefix)
        {
            // The prefix always ends with one "/": "a/b" and "a/b/" both become "a/b/", and null
            // becomes the root "".
            prefix = string.IsNullOrEmpty(prefix) ? "" : prefix.TrimEnd('/') + "/";
            var result = new Dictionary<string, ZipEntryModel>();
            using var archive = ZipFile.OpenRead(zipPath);
            foreach (var entry in archive.Entries)
            {
                var fullName = entry.FullName.Replace('\\', '/');
                // Skips entries outside the prefix and the entry of the prefix folder itself.
                if (!fullName.StartsWith(prefix, StringComparison.Ordinal) || fullName.Length == prefix.Length)
                {
                    continue;
                }
                var rest = fullName.Substring(prefix.Length);
                var slash = rest.IndexOf('/');
                var name = slash < 0 ? rest : rest.Substring(0, slash);
                // The first entry seen for a name wins, so a folder shows once however many
                // entries lie under it.
                if (result.ContainsKey(name))
                {
                    continue;
                }
                // No further "/" means a file directly in the folder; otherwise a folder row whose
                // FullName ends in "/" is built, dated from the first entry found under it.
                // Example: prefix "a/" and entry "a/b/c.txt" give folder "b" with FullName "a/b/".
                result[name] = slash < 0
                    ? new ZipEntryModel { Name = name, FullName = fullName, Length = entry.Length, LastWriteTime = entry.LastWriteTime.LocalDateTime }
                    : new ZipEntryModel { Name = name, FullName = prefix + name + "/", IsDirectory = true, LastWriteTime = entry.LastWriteTime.LocalDateTime };
            }
            return result.Values.ToList();
        }

        /// <summary>書庫内の項目（フォルダーなら中身ごと）を folder に展開する</summary>
        public static void Extract(string zipPath, string fullName, string folder)
        {
            using var archive = ZipFile.OpenRead(zipPath);
            var parent = fullName.TrimEnd('/');
            // parent is the archive path up to the item: "a/" for "a/b/" or "a/b.txt", "" for a
            // top-level item. Cutting it off keeps the item's own name, so "a/b/c.txt" is written
            // to folder\b\c.txt.
            parent = parent.Contains('/') ? parent.Substring(0, parent.LastIndexOf('/') + 1) : "";
            // Matches the item itself or, when fullName ends in "/", every entry under it.
            foreach (var entry in archive.Entries.Where(x => x.FullName == fullName || (fullName.EndsWith("/") && x.FullName.StartsWith(fullName))))
            {
                var target = Path.GetFullPath(Path.Combine(folder, entry.FullName.Substring(parent.Length)));
                // Entries whose resolved path would land outside folder, such as names containing
                // "..", are skipped.
                if (!target.StartsWith(Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Folder entries only create the folder; file entries create their parent folder
                // first and overwrite an existing file.
                if (entry.FullName.EndsWith("/"))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }
    }
}
