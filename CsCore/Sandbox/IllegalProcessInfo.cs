namespace CsCore.Sandbox
{
    /// <summary>
    /// The processes that must be closed before the sandbox is activated; the twin of RunningProgramInfo.
    /// </summary>
    public class IllegalProcessInfo
    {
        public static readonly IllegalProcessInfo Error = new IllegalProcessInfo(null) { HasError = true };

        public bool HasError { get; private set; } = false;
        public IReadOnlyList<ProcessEntity> Processes { get { return _Processes; } }

        private List<ProcessEntity> _Processes = new List<ProcessEntity>();

        public IllegalProcessInfo(IEnumerable<ProcessEntity> processes)
        {
            if (processes != null)
            {
                _Processes.AddRange(processes);
            }
        }
    }
}
