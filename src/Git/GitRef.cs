using System;

namespace MimeVik.Core.Git;

/// <summary>
/// One branch, remote-tracking branch or tag ref, with its target, upstream
/// tracking information and HEAD marker.
/// </summary>
public sealed class GitRef
{
    /// <summary>
    /// The full ref name, e.g. <c>refs/heads/main</c> or
    /// <c>refs/remotes/origin/main</c>.
    /// </summary>
    public required string FullName { get; init; }
    /// <summary>
    /// The object id the ref points at — a commit sha for a branch, but
    /// possibly an annotated tag object's own sha for a tag ref (see
    /// <see cref="PeeledSha"/>).
    /// </summary>
    public required string Sha { get; init; }
    /// <summary>
    /// Kind drives RemoteName and BranchPart, so it must agree with the prefix stripped from Name.
    /// </summary>
    public required RefKind Kind { get; init; }
    /// <summary>
    /// The short, human-readable name with the refs/heads/, refs/remotes/ or
    /// refs/tags/ prefix stripped, e.g. <c>main</c> or <c>origin/main</c>.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// The configured upstream for a local branch, e.g. <c>origin/main</c>;
    /// <c>null</c> when there is none.
    /// </summary>
    public string? Upstream { get; init; }
    /// <summary>Commits the local branch is ahead of its upstream.</summary>
    public int Ahead { get; init; }
    /// <summary>Commits the local branch is behind its upstream.</summary>
    public int Behind { get; init; }
    /// <summary>
    /// True when the branch has an upstream configured but it could not be
    /// resolved (e.g. the remote-tracking ref was pruned).
    /// </summary>
    public bool UpstreamGone { get; init; }
    /// <summary>
    /// True when this ref is the current branch.
    /// </summary>
    public bool IsHead { get; init; }
    /// <summary>
    /// The peeled commit for an annotated tag: the commit the tag points at,
    /// rather than the tag object's own <see cref="Sha"/>.
    /// </summary>
    public string? PeeledSha { get; init; }

    /// <summary>
    /// The commit a checkout/merge should target for this ref: the peeled
    /// commit for an annotated tag (<see cref="PeeledSha"/> is non-null), else
    /// <see cref="Sha"/> as-is.
    /// </summary>
    public string TargetSha => PeeledSha ?? Sha;

    /// <summary>
    /// The remote name for a <see cref="RefKind.RemoteBranch"/> (e.g.
    /// <c>origin</c> for <c>origin/main</c>), or <c>null</c> for any other kind.
    /// </summary>
    public string? RemoteName => Kind == RefKind.RemoteBranch
        ? Name.Split('/')[0]
        : null;

    /// <summary>
    /// The BRANCH part for a <see cref="RefKind.RemoteBranch"/>: the name with
    /// its remote prefix stripped (<c>main</c> for <c>origin/main</c>). A
    /// branch name may itself contain slashes, so this is everything after the
    /// FIRST <c>/</c> — e.g. <c>origin/feature/x</c> → <c>feature/x</c> — NOT
    /// the final path segment. For any other kind it is the full
    /// <see cref="Name"/>.
    /// </summary>
    public string BranchPart => Kind == RefKind.RemoteBranch && Name.Contains('/')
        ? Name[(Name.IndexOf('/') + 1)..]
        : Name;

    /// <summary>
    /// Returns the short name, so string formatting and list display show "main", not the full ref.
    /// </summary>
    public override string ToString() => Name;
}
