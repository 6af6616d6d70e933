/*
 * Reports which registered programs are running now, as ProgramEntity objects wrapped in
 * RunningProgramInfo, and shortens a program name for display. FindRunningProgram copies the
 * native array from WEventNotify into managed structures, maps them to entities and releases the
 * native block in a finally. A failed call or any exception returns the shared
 * RunningProgramInfo.Error.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;


namespace CsCore.Sandbox
{
    [DebuggerDisplay("{DisplayName,nq}, {Path}, {Arguments}")]
    public class ProgramEntity
    {
        public string DisplayName { get; private set; }
        public string Path { get; private set; }
        public string Arguments { get; private set; }

        public ProgramEntity(string displayName, string path, string args)
        {
            DisplayName = displayName;
            Path = path;
            Arguments = args;
        }

        /// <summary>
        /// Truncates long names: a 45-character DisplayName becomes its first 40 characters plus
        /// "…", 41 in all; a null DisplayName throws.
        /// </summary>
        public string ToDisplayString()
        {
            var maxLength = 40;
            var s = DisplayName;
            if (s.Length <= maxLength)
            {
                return s;
            }
            else
            {
                return s.Substring(0, maxLength) + "…";
            }
        }
    }

    [SuppressMessage("Reliability", "CA1001:型にデストラクタのないフィールドがある場合、その型はそれを所有してはならない", Justification = "<保留中>")]
    public class RunningProgramInfo
    {
        /// <summary>
        /// A single shared instance marks failure; it differs from an empty successful result only
        /// by HasError being true.
        /// </summary>
        public static readonly RunningProgramInfo Error = new RunningProgramInfo(null) { HasError = true };

        public bool HasError { get; private set; } = false;
        public IReadOnlyList<ProgramEntity> Programs { get { return _Programs; } }

        private List<ProgramEntity> _Programs = new List<ProgramEntity>();

        /// <summary>
        /// Enumerates programs once into a private list, so a lazy Select from the caller runs
        /// inside this constructor; null gives an empty list.
        /// </summary>
        public RunningProgramInfo(IEnumerable<ProgramEntity> programs = null)
        {
            if (programs != null)
            {
                _Programs.AddRange(programs);
            }
        }
    }

    public static class ProgramOperations
    {
        /// <summary>
        /// The registered programs that are running now, as the sandbox service reports them.
        /// </summary>
        public static RunningProgramInfo FindRunningProgram()
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                if (WEventNotify.GetRunningProgramList(out uint count, out ptr))
                {
                    return RunningProgramInfo.Error;
                }
                // A null pointer gives an empty list whatever count says; otherwise count entries
                // are read before the finally block frees the memory.
                var result = ptr == IntPtr.Zero ? new List<WEventNotify.RegisteredProgramInfo>()
                    : ptr.PtrToStructureList<WEventNotify.RegisteredProgramInfo>((int)count);
                return new RunningProgramInfo(result.Select(x => new ProgramEntity(x.DisplayName, x.Path, x.Arguments)));
            }
            catch (Exception)
            {
                return RunningProgramInfo.Error;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    WEventNotify.ReleaseSandboxProcessMemory(ptr);
                }
            }
        }
    }
}
