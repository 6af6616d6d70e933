/*
 * Turns a window's Win32 placement (position, size and show state) into a JSON string and back.
 * GetWindowPosition produces the string that SetWindowPosition later reads to restore the window.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Newtonsoft.Json;
using VALDADEX;

namespace ABSG_CORE3
{
    /// <summary>
    /// ウィンドウの位置と状態（WINDOWPLACEMENT）を設定に保存する文字列にする
    /// </summary>
    public static class WindowPlacement
    {
        public static void SetWindowPosition(string placement, Window window)
        {
            try
            {
                var value = JsonConvert.DeserializeObject<Win32.WINDOWPLACEMENT>(placement);
                // The size field is always overwritten with the struct size before the call,
                // whatever number the JSON held.
                value.length = Marshal.SizeOf<Win32.WINDOWPLACEMENT>();
                value.flags = 0;
                // 最小化では復元しない
                value.showCmd = value.showCmd == (int)SW.SHOWMINIMIZED ? (int)SW.SHOWNORMAL : value.showCmd;
                Win32.SetWindowPlacement(new WindowInteropHelper(window).Handle, ref value);
            }
            catch (Exception e)
            {
                // Bad JSON or a failed call is only logged; the window keeps its current
                // placement.
                CsCore.Logger.Instance.WriteErrorLog(e.ToString());
            }
        }

        public static string GetWindowPosition(Window window)
        {
            // length is set to the struct size before the native call fills in the rest.
            var value = new Win32.WINDOWPLACEMENT { length = Marshal.SizeOf<Win32.WINDOWPLACEMENT>() };
            Win32.GetWindowPlacement(new WindowInteropHelper(window).Handle, ref value);
            return JsonConvert.SerializeObject(value);
        }
    }
}
