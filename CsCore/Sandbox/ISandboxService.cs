using System.Diagnostics;

namespace CsCore.Sandbox
{
    /// <summary>
    /// The sandbox service as the login program uses it.
    /// </summary>
    public interface ISandboxService
    {
        event EventHandler ServiceRestartedAfterActivated;

        SettingId AddParentProcess(string exePath);

        void DelProcess(SettingId settingId);

        bool IsSandboxEnabled();

        void ThrowIfServiceUnAvailable();

        void Activate(string server);

        void Deactivate();

        void SaveDescendantProcessesSnapShot();

        void WaitDescendantProcessesExited();

        Task<int> WaitUntilProcessExited(Process process, CancellationToken cancellationToken);

        void WriteErrorLog(string message);
    }

    /// <summary>
    /// The id of a process setting registered with the sandbox service; new() is the empty id.
    /// </summary>
    public readonly struct SettingId
    {
        public SettingId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public bool IsZero => Value == 0;
    }
}
