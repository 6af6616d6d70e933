/*
 * Declares user32 window functions for P/Invoke, with the callback delegate and the sequential
 * structs they marshal, and the urlmon bind-status values. The bool results are marshalled as the
 * 4-byte Win32 BOOL.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace VALDADEX
{
    /// <summary>
    /// Win32 API
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Called once for each child window with the lParam passed to EnumChildWindows. Returning
        /// false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The system may refuse the switch when the calling process is not in the foreground, and
        /// the result is then false.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The result tells whether the window was visible before the call, not whether the call
        /// worked.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Copies at most nMaxCount characters, counting the terminating null, and returns the
        /// number copied, or 0 on failure. The StringBuilder's capacity must be at least nMaxCount.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must hold the struct's size in bytes before GetWindowPlacement or SetWindowPlacement
            /// is called, or both calls fail.
            /// </summary>
            public int length;
            public int flags;
            /// <summary>
            /// Takes the same SW_ values as ShowWindow's nCmdShow.
            /// </summary>
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        /// <summary>
        /// urlmon のバインド状態
        /// </summary>
        public enum BINDSTATUS
        {
            /// <summary>
            /// The values count up from 1, so BINDSTATUS_ENDDOWNLOADDATA is 6, as in urlmon.
            /// </summary>
            BINDSTATUS_FINDINGRESOURCE = 1,
            BINDSTATUS_CONNECTING,
            BINDSTATUS_REDIRECTING,
            BINDSTATUS_BEGINDOWNLOADDATA,
            BINDSTATUS_DOWNLOADINGDATA,
            BINDSTATUS_ENDDOWNLOADDATA,
        }
    }
}
