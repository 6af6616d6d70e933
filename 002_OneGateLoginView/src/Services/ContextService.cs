using System;
using CsCore;

namespace OneGateLoginView.Services;

public interface IContextService
{
    Options Option { get; }

    Exception Exception { get; }
}

/// <summary>
/// Holds the command line options and startup exception, fixed once at construction.
/// </summary>
internal class ContextService : IContextService
{
    public Options Option { get; }

    public Exception Exception { get; }

    public ContextService(Options option, Exception exception)
    {
        this.Option = option;
        this.Exception = exception;
    }
}
