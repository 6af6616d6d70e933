/*
 * Reads count consecutive structures of type T from unmanaged memory, starting at ptr, into a new
 * managed list.
 */
using System.Runtime.InteropServices;

namespace CsCore.Sandbox
{
    static class IntPtrExtensions
    {
        public static List<T> PtrToStructureList<T>(this IntPtr ptr, int count)
        {
            var list = new List<T>();
            for (var i = 0; i < count; i++)
            {
                // Elements sit back to back, so with a 16-byte T element 2 starts at ptr + 32.
                var p = ptr + Marshal.SizeOf(typeof(T)) * i;
                var st = Marshal.PtrToStructure<T>(p);
                list.Add(st);
            }
            return list;
        }
    }
}
