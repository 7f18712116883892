using System;

namespace MimeVik.Core.Git;

/// <summary>
/// One entry of the stash list.
/// </summary>
public sealed class StashEntry
{
    /// <summary>The stash's number N in <c>stash@{N}</c>.</summary>
    public required int Index { get; init; }
    /// <summary>The stash's name, e.g. <c>stash@{0}</c>.</summary>
    public required string Name { get; init; }
    /// <summary>The stash's full sha.</summary>
    public required string Sha { get; init; }
    /// <summary>The stash's commit date.</summary>
    public required DateTimeOffset Date { get; init; }
    /// <summary>The stash's own message.</summary>
    public required string Message { get; init; }
}
