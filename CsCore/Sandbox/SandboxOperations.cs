/*
 * Wraps the sandbox service's native calls and turns their failure results into exceptions.
 * Activate checks, in order, for running registered programs and illegal processes, then reads the
 * service start time and activates. It then starts a timer that compares the start time once a
 * second and raises ServiceRestartedAfterActivated once, when the value changes. Deactivate stops
 * that timer, ends the sandboxed processes and deactivates. SaveDescendantProcessesSnapShot stores
 * this process's descendants for a later WaitDescendantProcessesExited. lockObject guards the
 * timer field and the snapshot, which the timer thread and the callers share.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CsCore.Sandbox
{
    /// <summary>
    /// The sandbox service through its native library wEventNotify.
    /// </summary>
    public class SandboxOperations : ISandboxService
    {
        /// <summary>
        /// WaitDescendantProcessesExited throws once the snapshot has been polled, every 100 ms,
        /// for longer than this.
        /// </summary>
        private static readonly TimeSpan DescendantExitTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Used as both the first delay and the period of the restart timer.
        /// </summary>
        private static readonly TimeSpan RestartPollInterval = TimeSpan.FromSeconds(1);

        private readonly object lockObject = new object();
        private List<Process> snapshot = new List<Process>();
        private Timer restartWatch;
        /// <summary>
        /// The start time read just before activation; each timer tick compares a fresh reading
        /// with this value.
        /// </summary>
        private ulong serviceStartTime;

        public event EventHandler ServiceRestartedAfterActivated;

        public SettingId AddParentProcess(string exePath)
        {
            // The native call returns true on failure, so true throws and false yields the new id.
            if (WEventNotify.AddProcessSetting(exePath, out uint id))
            {
                throw new SandBoxAPIError();
            }
            return new SettingId(id);
        }

        public void DelProcess(SettingId settingId)
        {
            if (WEventNotify.DelProcessSetting(settingId.Value))
            {
                throw new SandBoxAPIError();
            }
        }

        public bool IsSandboxEnabled()
        {
            return WEventNotify.IsSandboxEnabled();
        }

        public void ThrowIfServiceUnAvailable()
        {
            if (WEventNotify.IsInvalidInstallType())
            {
                throw new InvalidInstallTypeError();
            }
            if (WEventNotify.IsRebootRequired())
            {
                throw new RebootRequiredException();
            }
        }

        public void Activate(string server)
        {
            // Every check below throws before the service is touched: registered programs first,
            // then illegal processes, then the start time, and only then activation.
            var programs = ProgramOperations.FindRunningProgram();
            if (programs.HasError)
            {
                throw new SandBoxAPIError();
            }
            if (programs.Programs.Count > 0)
            {
                throw new RegisteredProgramRunningException(programs.Programs);
            }

            var illegal = ProcessOperations.FindIllegalProcess();
            if (illegal.HasError)
            {
                throw new SandBoxAPIError();
            }
            if (illegal.Processes.Count > 0)
            {
                throw new IllegalProcessRunningException(illegal.Processes);
            }

            // Read before Activate, so a service restart at or after activation reads as a
            // different value.
            if (WEventNotify.GetServiceStartTime(out serviceStartTime))
            {
                throw new SandBoxAPIError();
            }
            if (WEventNotify.Activate(server))
            {
                throw new ActivationFailedException();
            }
            lock (lockObject)
            {
                // Any earlier timer is disposed, so a repeated Activate leaves exactly one watch
                // running.
                restartWatch?.Dispose();
                restartWatch = new Timer(_ => WatchServiceRestart(), null, RestartPollInterval, RestartPollInterval);
            }
        }

        private void WatchServiceRestart()
        {
            // A failed read or an unchanged start time is ignored until the next tick.
            if (WEventNotify.GetServiceStartTime(out var startTime) || startTime == serviceStartTime)
            {
                return;
            }
            lock (lockObject)
            {
                // The first tick to see a change clears the field under the lock; overlapping
                // ticks, or ticks after Deactivate, find null and return, so the event fires at
                // most once per activation.
                if (restartWatch == null)
                {
                    return;
                }
                restartWatch.Dispose();
                restartWatch = null;
            }
            Logger.Instance.WriteInfoLog("The sandbox service restarted while activated.");
            // Raised on the timer's thread-pool thread, not on the caller's.
            ServiceRestartedAfterActivated?.Invoke(this, EventArgs.Empty);
        }

        public void Deactivate()
        {
            // The watch is stopped first, so the teardown below is never reported as a restart.
            lock (lockObject)
            {
                restartWatch?.Dispose();
                restartWatch = null;
            }

            // A null list means the lookup failed; ToList fixes one set for both the count and the
            // termination.
            var processes = ProcessOperations.FindSandboxProcessList()?.ToList() ?? throw new SandBoxAPIError();
            if (processes.Count > 0)
            {
                ProcessOperations.TerminateProcess(processes);
                // A second lookup after terminating; any survivor throws before the service is
                // deactivated.
                var remained = ProcessOperations.FindSandboxProcessList() ?? throw new SandBoxAPIError();
                if (remained.Any())
                {
                    throw new SandboxedProcessRunningException();
                }
            }

            if (WEventNotify.Deactivate())
            {
                throw new SandBoxAPIError();
            }
        }

        /// <summary>
        /// Remembers the processes below this one (the WebView2 processes), to wait for them later.
        /// </summary>
        public void SaveDescendantProcessesSnapShot()
        {
            var parents = ReadParentProcessIds();
            var found = new HashSet<int> { Environment.ProcessId };
            // Passes repeat until one adds nothing, so descendants are found whatever the order of
            // the pairs. Example with this process as 10 and pairs (30,20), (20,10): pass one adds
            // 20, pass two adds 30, and pass three adds nothing and stops.
            for (var added = true; added;)
            {
                added = false;
                foreach (var (pid, parent) in parents)
                {
                    if (found.Contains(parent) && found.Add(pid))
                    {
                        added = true;
                    }
                }
            }
            // Only descendants remain, not this process itself.
            found.Remove(Environment.ProcessId);

            var processes = new List<Process>();
            foreach (var pid in found)
            {
                try
                {
                    // Each Process object kept here holds a handle until
                    // WaitDescendantProcessesExited disposes it.
                    processes.Add(Process.GetProcessById(pid));
                }
                catch (ArgumentException)
                {
                    // 既に終了している
                }
            }
            lock (lockObject)
            {
                // Replaces the previous snapshot as a whole.
                snapshot = processes;
            }
        }

        /// <summary>
        /// Waits for the processes of the snapshot to end; ProcessRemainedException when some outlive the wait.
        /// </summary>
        public void WaitDescendantProcessesExited()
        {
            List<Process> processes;
            lock (lockObject)
            {
                // The snapshot is taken and an empty list left behind, so a second wait without a
                // new snapshot returns at once.
                processes = snapshot;
                snapshot = new List<Process>();
            }
            var watch = Stopwatch.StartNew();
            try
            {
                while (processes.Any(x => !x.HasExited))
                {
                    if (watch.Elapsed > DescendantExitTimeout)
                    {
                        throw new ProcessRemainedException();
                    }
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Every handle is disposed whether all the processes ended or the timeout threw.
                processes.ForEach(x => x.Dispose());
            }
        }

        /// <summary>
        /// The process's exit code; on cancellation, ServiceRestarted without waiting further.
        /// </summary>
        public async Task<int> WaitUntilProcessExited(Process process, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation surfaces as OperationCanceledException, which the catch below turns
                // into a result.
                await process.WaitForExitAsync(cancellationToken);
                return process.ExitCode;
            }
            catch (OperationCanceledException)
            {
                // A cancelled token is read as a service restart, and the process is not waited
                // for any longer.
                return BrowserProcessExitCode.ServiceRestarted;
            }
        }

        public void WriteErrorLog(string message)
        {
            WEventNotify.WriteLog(message);
        }

        /// <summary>
        /// (process id, parent process id) of every process: a process snapshot on Windows, /proc elsewhere.
        /// </summary>
        private static List<(int Pid, int Parent)> ReadParentProcessIds()
        {
            var result = new List<(int, int)>();
            if (OperatingSystem.IsWindows())
            {
                var snapshotHandle = NativeMethods.CreateToolhelp32Snapshot(NativeMethods.TH32CS_SNAPPROCESS, 0);
                try
                {
                    // dwSize must hold the struct size before Process32First, or the Win32 walk
                    // fails.
                    var entry = new NativeMethods.PROCESSENTRY32 { dwSize = (uint)Marshal.SizeOf<NativeMethods.PROCESSENTRY32>() };
                    for (var ok = NativeMethods.Process32First(snapshotHandle, ref entry); ok; ok = NativeMethods.Process32Next(snapshotHandle, ref entry))
                    {
                        result.Add(((int)entry.th32ProcessID, (int)entry.th32ParentProcessID));
                    }
                }
                finally
                {
                    NativeMethods.CloseHandle(snapshotHandle);
                }
                return result;
            }
            // On other systems, each directory under /proc whose name is a number is one process.
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (!int.TryParse(Path.GetFileName(dir), out var pid))
                    {
                        continue;
                    }
                    var stat = File.ReadAllText(Path.Combine(dir, "stat"));
                    // "pid (name) state ppid ...": the name may hold spaces and parentheses
                    var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    // After the last ')' plus a space, field 0 is the state and field 1 the
                    // parent. Example: "12 (a) b) S 7 ..." gives "S 7 ...", so the parent is 7.
                    result.Add((pid, int.Parse(fields[1])));
                }
                catch (IOException)
                {
                    // 列挙中に終了した
                }
            }
            return result;
        }
    }
}
