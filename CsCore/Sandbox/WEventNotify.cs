/*
 * Declares the sandbox service's native entry points and the structs it lays out in memory. Each
 * bool is marshalled as a single byte, and true means the call failed, as the SandboxOperations
 * callers read it. Strings go as UTF-16 wherever CharSet.Unicode is set. The list calls return a
 * count and a native pointer, which the caller walks and passes back for release.
 */
using System.Runtime.InteropServices;

namespace CsCore.Sandbox
{
    /// <summary>
    /// The sandbox service's native library wEventNotify. Every call that returns bool returns true on failure.
    /// </summary>
    internal static class WEventNotify
    {
        private const string DllName = "wEventNotify";

        /// <summary>
        /// Sequential Unicode layout with fixed 260-character inline string buffers, so every entry
        /// in a native list has the same size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SandboxProcessInfo
        {
            public uint PID;
            /// <summary>
            /// ByValTStr copies the inline characters up to the first null or up to 260.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ImagePath;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string WindowTitle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct RegisteredProgramInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string DisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Path;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Arguments;
        }

        [DllImport(DllName, EntryPoint = "wEventNotify_IsExistedSandbox")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsExistedSandbox();

        /// <summary>
        /// On success, count is the number of entries and list points to count SandboxProcessInfo
        /// structs in native memory.
        /// </summary>
        [DllImport(DllName, EntryPoint = "wEventNotify_GetSandboxProcessList")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSandboxProcessList(out uint count, out IntPtr list);

        [DllImport(DllName, EntryPoint = "wEventNotify_GetIllegalProcessList")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetIllegalProcessList(out uint count, out IntPtr list);

        /// <summary>
        /// Takes a list pointer such as the list calls hand out; it returns nothing, so a failure
        /// cannot be seen here.
        /// </summary>
        [DllImport(DllName, EntryPoint = "wEventNotify_ReleaseSandboxProcessMemory")]
        public static extern void ReleaseSandboxProcessMemory(IntPtr list);

        [DllImport(DllName, EntryPoint = "wEventNotify_RequestKillProcess")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RequestKillProcess(uint count, IntPtr pidArray, uint timeoutMs);
        [DllImport(DllName, EntryPoint = "wEventNotify_GetRunningProgramList")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetRunningProgramList(out uint count, out IntPtr list);

        /// <summary>
        /// The returned id is what DelProcessSetting later takes back.
        /// </summary>
        [DllImport(DllName, EntryPoint = "wEventNotify_AddProcessSetting", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddProcessSetting(string exePath, out uint id);

        [DllImport(DllName, EntryPoint = "wEventNotify_DelProcessSetting")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DelProcessSetting(uint id);

        [DllImport(DllName, EntryPoint = "wEventNotify_IsSandboxEnabled")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsSandboxEnabled();

        [DllImport(DllName, EntryPoint = "wEventNotify_IsInvalidInstallType")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsInvalidInstallType();

        [DllImport(DllName, EntryPoint = "wEventNotify_IsRebootRequired")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsRebootRequired();

        /// <summary>
        /// server is passed as a UTF-16 string.
        /// </summary>
        [DllImport(DllName, EntryPoint = "wEventNotify_Activate", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Activate(string server);

        [DllImport(DllName, EntryPoint = "wEventNotify_Deactivate")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Deactivate();

        /// <summary>Seconds since 1970 at which the service last started.</summary>
        [DllImport(DllName, EntryPoint = "wEventNotify_GetServiceStartTime")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetServiceStartTime(out ulong startTime);

        [DllImport(DllName, EntryPoint = "wEventNotify_WriteLog", CharSet = CharSet.Unicode)]
        public static extern void WriteLog(string message);
    }
}
