using System.Text.Json.Serialization;
using MimeVik.Core.Git;

namespace MimeVik.Core.Hosting;

/// <summary>Which flavour of hosting service a remote belongs to.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ProviderKind>))]
public enum ProviderKind
{
    /// <summary>
    /// The string converter writes members by name, so renaming one breaks previously saved values
    /// while reordering does not.
    /// </summary>
    GitHub,
    GitHubEnterprise,
    GitLab,
    Bitbucket,
    AzureDevOps,
    Gitea,
    Generic,
}

/// <summary>
/// These two have no converter and serialize as numbers, so keep member order stable.
/// </summary>
public enum PrMergeMethod { Merge, Squash, Rebase }

public enum ReviewVerdict { Approve, RequestChanges, Comment }

/// <summary>
/// Access to a hosting provider's account profile and pull requests (or the nearest
/// equivalent — GitLab's merge requests land here too): list them and open new ones.
/// </summary>
public interface IHostingApi
{
    ProviderKind Provider { get; }

    Task<AccountProfile> GetProfileAsync(GitCredential credential, CancellationToken ct = default);

    Task<List<PullRequestInfo>> GetPullRequestsAsync(
        RemoteLocation repo, GitCredential credential, CancellationToken ct = default);

    Task<PullRequestInfo> CreatePullRequestAsync(
        RemoteLocation repo, GitCredential credential, CreatePullRequest request,
        CancellationToken ct = default);
}
