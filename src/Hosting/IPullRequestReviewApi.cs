namespace MimeVik.Core.Hosting;

/// <summary>
/// Act-on-a-pull-request capability: read the full change, review it, merge it. Lives beside
/// <see cref="IHostingApi"/> rather than inside it so providers that offer the list but not
/// full review can simply not implement it.
/// </summary>
public interface IPullRequestReviewApi
{
    /// <summary>Whether <see cref="ReviewVerdict.RequestChanges"/> can be held against a PR.</summary>
    bool HasRequestChanges { get; }

    /// <summary>The merge strategies this provider permits.</summary>
    IReadOnlyList<PrMergeMethod> MergeMethods { get; }

    /// <summary>Fetch PR <paramref name="number"/>'s full detail.</summary>
    Task<PullRequestDetail> GetPullRequestDetailAsync(
        RemoteLocation repo, GitCredential credential, int number, CancellationToken ct = default);

    /// <summary>
    /// Offer RequestChanges only where HasRequestChanges is true.
    /// </summary>
    Task SubmitReviewAsync(
        RemoteLocation repo, GitCredential credential, int number,
        ReviewVerdict verdict, string body, CancellationToken ct = default);

    /// <summary>
    /// Pass a method from MergeMethods. Nothing in this interface checks that the method is one of
    /// them.
    /// </summary>
    Task MergePullRequestAsync(
        RemoteLocation repo, GitCredential credential, int number,
        PrMergeMethod method, CancellationToken ct = default);
}
