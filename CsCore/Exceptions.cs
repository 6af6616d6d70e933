namespace CsCore
{
    public class TenantIsNotExistsException : Exception
    {
    }

    /// <summary>
    /// The browser's sign-in with the handed-over session failed; ExitCode is the browser's exit code (3, 4 or 5).
    /// </summary>
    public class OneGateAutoLoginFailedException : Exception
    {
        public OneGateAutoLoginFailedException(int exitCode, string message) : base(message)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; }
    }
}
