/*
 * Defines the sandbox exception types, each taking its message from the project's resource strings
 * except SandBoxUnavailableError, which takes one from its caller. InvalidInstallTypeError and
 * RebootRequiredException derive from SandBoxUnavailableError, so one catch of that type covers
 * all three.
 */
using CsCore.Properties;


namespace CsCore.Sandbox
{
    public class SandBoxAPIError : Exception
    {
        public SandBoxAPIError() : base(Resources.RsStrMsgSandBoxAPIError) { }
    }

    public class SandBoxUnavailableError : Exception
    {
        public SandBoxUnavailableError(string message) : base(message) { }
    }

    public class InvalidInstallTypeError : SandBoxUnavailableError
    {
        public InvalidInstallTypeError() : base(Resources.RsStrMsgInvalidInstallType) { }
    }

    public class RebootRequiredException : SandBoxUnavailableError
    {
        public RebootRequiredException() : base(Resources.RsStrMsgSystemRebootIsRequired) { }
    }

    public class ProcessRemainedException : Exception
    {
        public ProcessRemainedException() : base(Resources.RsStrMsgErrorProcessRemained) { }
    }

    public class ActivationFailedException : Exception
    {
        public ActivationFailedException() : base(Resources.RsStrMsgFailedToActivateWrappingBox) { }
    }
}
