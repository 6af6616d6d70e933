//------------------------------------------------------------------------------
// Strongly typed access to ItemResource.resx (the form ResXFileCodeGenerator writes, kept short).
//------------------------------------------------------------------------------
namespace VALDADEX.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class ItemResource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("VALDADEX.Resources.ItemResource", typeof(ItemResource).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Open => ResourceManager.GetString("Open", Culture);

        public static string OpenInNewTab => ResourceManager.GetString("OpenInNewTab", Culture);

        public static string OpenInNewWindow => ResourceManager.GetString("OpenInNewWindow", Culture);

        public static string Setting => ResourceManager.GetString("Setting", Culture);

        public static string UpdateAvailable => ResourceManager.GetString("UpdateAvailable", Culture);

        public static string ColumnName => ResourceManager.GetString("ColumnName", Culture);

        public static string ColumnLastModified => ResourceManager.GetString("ColumnLastModified", Culture);

        public static string ColumnTypeName => ResourceManager.GetString("ColumnTypeName", Culture);

        public static string ColumnSize => ResourceManager.GetString("ColumnSize", Culture);

        public static string OpenWithApp => ResourceManager.GetString("OpenWithApp", Culture);

        public static string Copy => ResourceManager.GetString("Copy", Culture);

        public static string CopyPath => ResourceManager.GetString("CopyPath", Culture);

        public static string Extract => ResourceManager.GetString("Extract", Culture);

        public static string ShowInFolder => ResourceManager.GetString("ShowInFolder", Culture);

        public static string Delete => ResourceManager.GetString("Delete", Culture);

        public static string Refresh => ResourceManager.GetString("Refresh", Culture);

        public static string FileBrowser => ResourceManager.GetString("FileBrowser", Culture);

        public static string Cancel => ResourceManager.GetString("Cancel", Culture);

        public static string TenantCode => ResourceManager.GetString("TenantCode", Culture);

        public static string ServerHost => ResourceManager.GetString("ServerHost", Culture);

        public static string ServerPort => ResourceManager.GetString("ServerPort", Culture);

        public static string CertCn => ResourceManager.GetString("CertCn", Culture);

        public static string CertSerial => ResourceManager.GetString("CertSerial", Culture);

        public static string CertExpire => ResourceManager.GetString("CertExpire", Culture);

        public static string UserName => ResourceManager.GetString("UserName", Culture);

        public static string DefaultBrowser => ResourceManager.GetString("DefaultBrowser", Culture);

        public static string IsDefaultBrowser => ResourceManager.GetString("IsDefaultBrowser", Culture);

        public static string NotDefaultBrowser => ResourceManager.GetString("NotDefaultBrowser", Culture);

        public static string SetDefaultBrowser => ResourceManager.GetString("SetDefaultBrowser", Culture);

        public static string DefaultZoom => ResourceManager.GetString("DefaultZoom", Culture);

        public static string SearchEngine => ResourceManager.GetString("SearchEngine", Culture);

        public static string AppName => ResourceManager.GetString("AppName", Culture);

        public static string UpToDate => ResourceManager.GetString("UpToDate", Culture);

        public static string CheckingUpdate => ResourceManager.GetString("CheckingUpdate", Culture);

        public static string Download => ResourceManager.GetString("Download", Culture);

        public static string ConnectionStatus => ResourceManager.GetString("ConnectionStatus", Culture);

        public static string About => ResourceManager.GetString("About", Culture);

        public static string Reload => ResourceManager.GetString("Reload", Culture);

        public static string CopyUrl => ResourceManager.GetString("CopyUrl", Culture);

        public static string OpenInDefaultBrowser => ResourceManager.GetString("OpenInDefaultBrowser", Culture);

        public static string CloseTab => ResourceManager.GetString("CloseTab", Culture);

        public static string TabList => ResourceManager.GetString("TabList", Culture);

        public static string NewTab => ResourceManager.GetString("NewTab", Culture);

        public static string NewWindow => ResourceManager.GetString("NewWindow", Culture);

        public static string Back => ResourceManager.GetString("Back", Culture);

        public static string Forward => ResourceManager.GetString("Forward", Culture);

        public static string Stop => ResourceManager.GetString("Stop", Culture);

        public static string Home => ResourceManager.GetString("Home", Culture);

        public static string Logout => ResourceManager.GetString("Logout", Culture);

        public static string Quit => ResourceManager.GetString("Quit", Culture);

        public static string Downloads => ResourceManager.GetString("Downloads", Culture);

        public static string DownloadFolder => ResourceManager.GetString("DownloadFolder", Culture);

        public static string History => ResourceManager.GetString("History", Culture);

        public static string ZoomIn => ResourceManager.GetString("ZoomIn", Culture);

        public static string ZoomOut => ResourceManager.GetString("ZoomOut", Culture);

        public static string ZoomReset => ResourceManager.GetString("ZoomReset", Culture);

        public static string FindInPage => ResourceManager.GetString("FindInPage", Culture);

        public static string Print => ResourceManager.GetString("Print", Culture);

        public static string Menu => ResourceManager.GetString("Menu", Culture);

        public static string CertificateInfo => ResourceManager.GetString("CertificateInfo", Culture);

        public static string Cut => ResourceManager.GetString("Cut", Culture);

        public static string Paste => ResourceManager.GetString("Paste", Culture);
    }
}
