namespace MimeVik.Core.Hosting;

/// <summary>
/// Reads and creates a provider's issues. Mirrors <see cref="IHostingApi"/>.
/// </summary>
public interface IIssuesApi
{
    /// <summary>
    /// There is no paging or filter parameter, so the list holds whatever one call returns.
    /// </summary>
    Task<List<IssueInfo>> GetIssuesAsync(
        RemoteLocation repo, GitCredential credential, CancellationToken ct = default);

    Task<IssueInfo> CreateIssueAsync(
        RemoteLocation repo, GitCredential credential, string title, string body,
        CancellationToken ct = default);
}
