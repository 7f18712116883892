namespace MimeVik.Core.Git;

/// <summary>
/// Thrown when the git executable cannot be located or started. Useful to show a friendly
/// message instead of a raw process error.
/// </summary>
public sealed class GitNotFoundException : Exception
{
    /// <summary>
    /// The inner exception, when given, keeps the process start error for the log.
    /// </summary>
    public GitNotFoundException(string message, Exception? inner = null) : base(message, inner) { }
}
