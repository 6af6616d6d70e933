/*
 * Exceptions that carry lists of running ProgramEntity or ProcessEntity objects for whoever
 * catches them; their constructors pass no message, so Exception's default message is used, and
 * SandboxedProcessRunningException carries no data.
 */
namespace CsCore.Sandbox
{
	
	
	public class RegisteredProgramRunningException : Exception
	{
        public RegisteredProgramRunningException(IReadOnlyList<ProgramEntity> programEntities)
        {
            ProgramEntities = programEntities;
        }

        public IReadOnlyList<ProgramEntity> ProgramEntities
        {
            get;
            private set;
        }
    }
    
    public class IllegalProcessRunningException : Exception
    {
        public IllegalProcessRunningException(IReadOnlyList<ProcessEntity> processEntities)
        {
            ProcessEntities = processEntities;
        }

        public IReadOnlyList<ProcessEntity> ProcessEntities
        {
            get;
            private set;
        }
    }

    public class SandboxedProcessRunningException : Exception
    {
    }
}
