namespace MimeVik.Core.Hosting;

/// <summary>
/// The write side: create a repository on a provider, and upload an SSH key to the account.
/// </summary>
public interface IRepositoryPublishApi
{
    /// <summary>Create a repository under <paramref name="owner"/>'s namespace.</summary>
    Task<PublishedRepository> CreateRepositoryAsync(
        GitCredential credential, string owner, string name, string description,
        bool isPrivate, CancellationToken ct = default);

    /// <summary>Upload a public key. Keys belong to the account itself, so no repo/owner
    /// coordinates the way CreateRepositoryAsync needs them.</summary>
    Task AddSshKeyAsync(
        GitCredential credential, string title, string publicKey, CancellationToken ct = default);
}
