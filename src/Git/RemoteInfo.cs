namespace MimeVik.Core.Git;

/// <summary>
/// One configured remote with its fetch URL and, when known, its push URL.
/// </summary>
public sealed class RemoteInfo
{
    /// <summary>
    /// The remote's short name as a plain string, with no derivation done here.
    /// </summary>
    public required string Name { get; init; }
    public required string FetchUrl { get; init; }
    /// <summary>
    /// Null when no separate push URL is known; nothing here falls back to FetchUrl.
    /// </summary>
    public string? PushUrl { get; init; }
}
