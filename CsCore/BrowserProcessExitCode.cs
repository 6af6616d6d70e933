namespace CsCore
{
    /// <summary>
    /// The browser's exit codes, read by the login program.
    /// </summary>
    public static class BrowserProcessExitCode
    {
        public const int Quit = 0;
        public const int Logout = 1;
        public const int ServiceRestarted = 2;
        public const int AutoLoginCertificateError = 3;
        public const int AutoLoginNoLicense = 4;
        public const int AutoLoginFailed = 5;

        /// <summary>True for the codes that end the session without asking the user.</summary>
        public static bool IsForcedLogout(int exitCode)
        {
            return exitCode >= ServiceRestarted && exitCode <= AutoLoginFailed;
        }
    }
}
