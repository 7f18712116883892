namespace MimeVik.Core.Git;

/// <summary>
/// One row of the history list: a commit and its parents, or the row that stands for the
/// uncommitted changes in the working tree.
/// </summary>
public sealed class CommitInfo
{
    public required string Sha { get; init; }
    /// <summary>Parent shas, first parent first (empty for a root commit).</summary>
    public required IReadOnlyList<string> Parents { get; init; }
    /// <summary>True for the working-tree row above HEAD rather than a real commit.</summary>
    public bool IsWorkingTree { get; init; }
}
