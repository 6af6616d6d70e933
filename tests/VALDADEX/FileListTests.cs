/*
 * Checks the file list view model for a plain folder and for a zip archive. Navigate builds a new
 * view model, calls OnNavigatedTo with the given parameters and captures the
 * FileBrowserNavigateComplete event published during that call. Later steps open an entry and feed
 * the resulting event's path back into Navigate, as the browser would.
 */
using System.IO.Compression;
using ABSG_CORE3;
using Prism.Regions;
using VALDADEX.Event;
using VALDADEX.ViewModels;
using Xunit;

namespace Tests.VALDADEX;

public class FileListTests
{
    private static (FileListControlViewModel List, FileBrowserNavigateCompleteEventArgs Completed) Navigate(NavigationParameters parameters)
    {
        // The handler is subscribed before OnNavigatedTo and removed in finally. The event is
        // therefore caught only if it is published synchronously during the call, and no handler
        // is left behind for other tests.
        FileBrowserNavigateCompleteEventArgs completed = null;
        Action<object> handler = x => completed = (FileBrowserNavigateCompleteEventArgs)x;
        MessagingCenter.Instance.FileBrowserNavigateComplete.Subscribe(handler);
        try
        {
            var list = new FileListControlViewModel();
            list.OnNavigatedTo(new NavigationContext(null, "FileListControl", parameters));
            return (list, completed);
        }
        finally
        {
            MessagingCenter.Instance.FileBrowserNavigateComplete.Unsubscribe(handler);
        }
    }

    [Fact]
    public void Folder_ListsFoldersFirst_AndReportsTheNavigation()
    {
        var dir = TestSupport.NewTempDir();
        // The folder "zeta" is listed before the files despite its name. The files follow by name,
        // and only b.zip is marked as a root zip file.
        Directory.CreateDirectory(Path.Combine(dir, "zeta"));
        File.WriteAllText(Path.Combine(dir, "a.txt"), "12345");
        File.WriteAllText(Path.Combine(dir, "b.zip"), "");

        var (list, completed) = Navigate(new NavigationParameters
        {
            ["path"] = dir, ["Uid"] = "W1", ["InZip"] = false, ["sourceZip"] = "", ["InSelMode"] = true, ["IsMulti"] = true,
        });

        Assert.Equal(new[] { "zeta", "a.txt", "b.zip" }, list.Items.Select(x => x.FileName));
        Assert.True(list.Items[0].IsDirectory);
        // Size is the byte count of "12345".
        Assert.Equal((5L, false), (list.Items[1].Size, list.Items[1].IsRootZipFile));
        Assert.True(list.Items[2].IsRootZipFile);
        Assert.Equal(Path.Combine(dir, "a.txt"), list.Items[1].FilePath);
        Assert.True(list.IsFileSelectMode && list.IsMulti);
        Assert.Equal((dir, false), (completed.Path, completed.InZip));
        Assert.Equal("FileListControl", completed.Context.Source);
    }

    [Fact]
    public void Zip_ListsTheArchiveRoot_ThenAFolderInside_AndOpensEntries()
    {
        // The archive has no entries for its folders; "sub" and "deeper" appear only as prefixes
        // of file entries.
        var zip = Path.Combine(TestSupport.NewTempDir(), "docs.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            foreach (var name in new[] { "readme.txt", "sub/inner.txt", "sub/deeper/x.txt" })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(name);
            }
        }

        var (root, completed) = Navigate(new NavigationParameters { ["path"] = zip, ["Uid"] = "W1", ["InZip"] = true, ["sourceZip"] = "" });
        // At the archive root only the first path segment is shown, folders before files, so "sub"
        // appears once and "deeper" not at all.
        Assert.Equal(new[] { "sub", "readme.txt" }, root.Items.Select(x => x.FileName));
        var sub = root.Items[0];
        // A folder inside the archive keeps the entry prefix, with its trailing slash, as
        // FilePath, and the archive's path as its source.
        Assert.Equal(("sub/", true, true, zip), (sub.FilePath, sub.IsDirectory, sub.IsZip, sub.SouceFilePath));
        Assert.True(completed.InZip);

        OpenFileOrDirectoryEventArgs opened = null;
        Action<object> handler = x => opened = (OpenFileOrDirectoryEventArgs)x;
        MessagingCenter.Instance.OpenFileOrDirectory.Subscribe(handler);
        root.SelectedFile = sub;
        // Opening a selected entry publishes OpenFileOrDirectory with the entry path, the archive
        // path, the folder flag and the Uid from navigation.
        root.OpenCommand.Execute(null);
        MessagingCenter.Instance.OpenFileOrDirectory.Unsubscribe(handler);
        Assert.Equal(("sub/", zip, true, "W1"), (opened.Path, opened.SourceZipPath, opened.IsDirectory, opened.Uid));

        // Feeding the opened path and archive back in lists the next level, with file paths still
        // relative to the archive root.
        var (inner, innerCompleted) = Navigate(new NavigationParameters { ["path"] = opened.Path, ["InZip"] = true, ["sourceZip"] = opened.SourceZipPath });
        Assert.Equal(new[] { "deeper", "inner.txt" }, inner.Items.Select(x => x.FileName));
        Assert.Equal("sub/inner.txt", inner.Items[1].FilePath);
        Assert.Equal(zip, innerCompleted.SourceZipPath);
    }
}
