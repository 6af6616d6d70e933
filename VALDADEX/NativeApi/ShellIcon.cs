/*
 * Gets the small shell icon for a file type as a frozen WPF image. GetIcon calls SHGetFileInfo
 * with SHGFI_USEFILEATTRIBUTES, so only the name and the directory flag decide the icon and the
 * file need not exist. The returned icon handle is converted to a BitmapSource and then destroyed;
 * any failure gives null.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VALDADEX.NativeApi
{
    /// <summary>
    /// ファイル種別のアイコン（シェルの小さいアイコン）
    /// </summary>
    public static class ShellIcon
    {
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// Field order, types and the fixed Unicode buffers of 260 and 80 characters must match the
        /// native SHFILEINFO the call fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>名前（拡張子）で決まるアイコン。取得できなければ null。</summary>
        public static ImageSource GetIcon(string fileName, bool isDirectory)
        {
            try
            {
                var info = new SHFILEINFO();
                // The struct size is passed so the native call knows how much it may write.
                SHGetFileInfo(fileName, isDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL, ref info,
                    (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
                // No handle means the shell returned no icon; there is nothing to destroy then.
                if (info.hIcon == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    var source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Freezing makes the image read-only and usable from threads other than the
                    // one that created it, so a cached icon can be shared.
                    source.Freeze();
                    return source;
                }
                finally
                {
                    // The native handle is released whether or not the conversion succeeded.
                    DestroyIcon(info.hIcon);
                }
            }
            catch (Exception e)
            {
                // Failures are logged by message only and reported as null, the same as having no
                // icon.
                CsCore.Logger.Instance.WriteErrorLog(e.Message);
                return null;
            }
        }
    }
}
