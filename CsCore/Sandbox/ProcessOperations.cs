/*
 * Queries the sandbox service through WEventNotify for illegal and sandboxed processes, turns the
 * native arrays it returns into ProcessEntity objects, formats them as text, and asks the service
 * to kill a set of processes. Each query copies the native array into managed structures with
 * PtrToStructureList, then releases the native block with ReleaseSandboxProcessMemory in a
 * finally, so entities are built from the managed copies. A true return from a WEventNotify call
 * is treated as failure.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace CsCore.Sandbox
{
    [DebuggerDisplay("{Id,nq}: {Title}, {Name}, {Path}")]
    public class ProcessEntity
    {
        public uint Id { get; private set; }
        public string Name { get; private set; }
        public string Title { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// Leaves Path null, since only the four-argument constructor below sets it; both query
        /// methods here use this one and pass the image path as the name.
        /// </summary>
        public ProcessEntity(uint id, string name, string title)
        {
            Id = id;
            Name = name;
            Title = title;
        }

        public ProcessEntity(string path, uint id, string name, string title)
            : this(id, name, title)
        {
            Path = path;
        }

        /// <summary>
        /// Substitutes placeholders for a null or empty title or name; for Id 42, an empty Title
        /// and Name "a.exe" it returns "42: [no title] a.exe".
        /// </summary>
        public string ToDisplayString()
        {
            string title = "no title";
            string name = "no name";
            if (!string.IsNullOrEmpty(Title))
            {
                title = Title;
            }
            if (!string.IsNullOrEmpty(Name))
            {
                name = Name;
            }
            return $"{Id}: [{title}] {name}";
        }
    }

    public static class ProcessOperations
    {
        
        /// <summary>
        /// Returns the shared Error instance when the service call reports failure or anything
        /// throws, and a result built from null when no processes are reported.
        /// </summary>
        public static IllegalProcessInfo FindIllegalProcess()
        {
            IntPtr ptr = IntPtr.Zero;

            try
            {
                uint count = 0;
                if (WEventNotify.GetIllegalProcessList(out count, out ptr))
                {
                    return IllegalProcessInfo.Error;
                }
                // A zero count returns early, but the finally block still releases ptr if the
                // service set it.
                if (count == 0)
                {
                    return new IllegalProcessInfo(null);
                }

                // The copy has to finish here, before the finally block releases the native memory
                // it reads from.
                var result = ptr.PtrToStructureList<WEventNotify.SandboxProcessInfo>((int)count);

                return new IllegalProcessInfo(result.Select(x => new ProcessEntity(
                    x.PID, x.ImagePath, x.WindowTitle)));
            }
            catch (Exception)
            {
                return IllegalProcessInfo.Error;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    WEventNotify.ReleaseSandboxProcessMemory(ptr);
                }
            }
        }

        /// <summary>
        /// Produces the same text as ProcessEntity.ToDisplayString for each entity, one string per
        /// entity in input order.
        /// </summary>
        public static IReadOnlyList<string> BuildProcessListString(IEnumerable<ProcessEntity> processList)
        {
            var results = new List<string>();
            foreach (var process in processList)
            {
                string title = "no title";
                string name = "no name";
                if (!string.IsNullOrEmpty(process.Title))
                {
                    title = process.Title;
                }
                if (!string.IsNullOrEmpty(process.Name))
                {
                    name = process.Name;
                }
                results.Add($"{process.Id}: [{title}] {name}");
            }
            return results;
        }

        /// <summary>
        /// Serializes FindSandboxProcessList, so only one thread at a time queries the service and
        /// releases its native list.
        /// </summary>
        private static object FindSandboxProcessesLock = new object();

        public static IEnumerable<ProcessEntity> FindSandboxProcessList()
        {
            lock (FindSandboxProcessesLock)
            {
                var processList = new List<ProcessEntity>();

                bool isExisted = WEventNotify.IsExistedSandbox();
                Logger.Instance.WriteDebugLog($"wEventNotify_IsExistedSandbox results {isExisted}");
                // When no sandbox exists the process list is never queried and an empty list comes
                // back.
                if (!isExisted)
                {
                    return processList;
                }

                IntPtr ptr = IntPtr.Zero;
                List<WEventNotify.SandboxProcessInfo> results;
                // There is no catch here: exceptions from the native calls or the copy reach the
                // caller after the finally block frees the memory.
                try
                {
                    uint count = 0;
                    if (WEventNotify.GetSandboxProcessList(out count, out ptr))
                    {
                        Logger.Instance.WriteDebugLog("Failed to wEventNotify_GetSandboxProcessList");
                        // A failed list call yields null rather than an empty list, so callers can
                        // tell failure apart from no processes.
                        return null;
                    }
                    if (ptr == IntPtr.Zero || count == 0)
                    {
                        return processList;
                    }

                    results = ptr.PtrToStructureList<WEventNotify.SandboxProcessInfo>((int)count);
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        WEventNotify.ReleaseSandboxProcessMemory(ptr);
                    }
                }

                // Entities are built after the native block is released, from the managed copies
                // held in results.
                foreach (var result in results)
                {
                    var entry = new ProcessEntity(result.PID, result.ImagePath, result.WindowTitle);
                    processList.Add(entry);
                    Logger.Instance.WriteDebugLog(entry.ToDisplayString());
                }
                return processList;
            }
        }

        
        /// <summary>
        /// Converts each id to Int32, copies the ids into a CoTaskMem buffer and passes their count
        /// and the buffer address to RequestKillProcess; the buffer is freed after the call
        /// returns.
        /// </summary>
        internal static void TerminateProcess(IEnumerable<ProcessEntity> processList)
        {
            List<int> pids = new List<int>();
            foreach (ProcessEntity process in processList)
            {
                // Convert.ToInt32 throws OverflowException for an id above Int32.MaxValue.
                int pid = Convert.ToInt32(process.Id);
                pids.Add(pid);
            }
            var pidArray = pids.ToArray();
            var unmanagedArray = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Int32)) * pidArray.Length);
            Marshal.Copy(pidArray, 0, unmanagedArray, pidArray.Length);

            // A true return is only logged; the caller gets no sign of failure.
            if (WEventNotify.RequestKillProcess((uint)pidArray.Length, unmanagedArray, 60000))
            {
                Logger.Instance.WriteDebugLog($"error on wEventNotify_RequestKillProcess");
            }
            Marshal.FreeCoTaskMem(unmanagedArray);
        }
    }
}
