/*
 * Plain records for pull requests as hosting providers report them: the list entry, a creation
 * request, reviews, comments, and a detail object that nests the list entry.
 */
using MimeVik.Core.Git;

namespace MimeVik.Core.Hosting;

/// <summary>One pull request (or merge request) as the provider lists it.</summary>
public sealed record PullRequestInfo(
    int Number, string Title, string Author, string SourceBranch, string TargetBranch, string Url);

/// <summary>What a new pull request asks for: merge <c>SourceBranch</c> into <c>TargetBranch</c>.</summary>
public sealed record CreatePullRequest(string Title, string Body, string SourceBranch, string TargetBranch);

public sealed record PrReview(string Author, string State, string Body, DateTimeOffset? When)
{
    /// <summary>
    /// Approval needs an exact, case-insensitive "APPROVED". Any state containing "CHANGES", such
    /// as "changes_requested", counts as changes requested.
    /// </summary>
    public bool IsApproval => State.Equals("APPROVED", StringComparison.OrdinalIgnoreCase);

    public bool IsChangesRequested => State.Contains("CHANGES", StringComparison.OrdinalIgnoreCase);
}

public sealed record PrComment(string Author, string Body, DateTimeOffset? When);

public sealed class PullRequestDetail
{
    public required PullRequestInfo Info { get; init; }

    public string Body { get; init; } = "";

    public bool? Mergeable { get; init; }

    public bool IsMerged { get; init; }

    public string HeadSha { get; init; } = "";

    /// <summary>
    /// The list is get-only and starts empty, so callers fill it with Add after construction.
    /// </summary>
    public List<PrReview> Reviews { get; } = [];

    public List<PrComment> Comments { get; } = [];
}
