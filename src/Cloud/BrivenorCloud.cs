/*
 * Holds immutable records for a cloud workspace, its team and its linked repositories, plus an
 * exception for when the cloud cannot be reached.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MimeVik.Core.Cloud;

// ── Models ────────────────────────────────────────────────────────────────────

public sealed record CloudRepo(Guid Id, string Name, string RemoteUrl);

/// <summary>
/// Repos lists the workspace's linked repositories, each with its own id, name and remote URL.
/// </summary>
public sealed record CloudWorkspace(
    Guid             Id,
    string           Name,
    string           Description,
    string           TeamName,
    string           TeamSlug,
    IReadOnlyList<CloudRepo> Repos);

// ── Exceptions ────────────────────────────────────────────────────────────────

public sealed class CloudUnavailableException : Exception
{
    /// <summary>
    /// The inner exception defaults to null, so a caller can pass only a message or also wrap the
    /// underlying failure.
    /// </summary>
    public CloudUnavailableException(string message, Exception? inner = null) : base(message, inner) { }
}
