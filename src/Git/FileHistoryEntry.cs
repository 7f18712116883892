namespace MimeVik.Core.Git;

/// <summary>
/// One commit that touched the tracked file, paired with the path AS IT WAS at
/// that commit.
/// </summary>
public sealed record FileHistoryEntry(
    /// <summary>The commit that contains <see cref="PathAtCommit"/>.</summary>
    CommitInfo Commit,
    /// <summary>
    /// The file's path AT that commit (the rename destination when the file
    /// was renamed, else the original path).
    /// </summary>
    string PathAtCommit
);
