using System.Text.Json.Serialization;

namespace MimeVik.Core.Hosting;

/// <summary>
/// How a sign-in's token is obtained: through the browser, or through an RFC 8628
/// device-authorization flow.
/// </summary>
public enum CredentialSignInMode { Browser, DeviceCode }

/// <summary>How the user chose to sign in to a provider.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<SignInMethod>))]
public enum SignInMethod { Browser, DeviceCode, Token }

/// <summary>
/// Where a remote lives: its host, owner (user, organisation or nested group) and repository name.
/// Project is set only for Azure DevOps, whose repositories sit inside a project.
/// </summary>
public sealed record RemoteLocation(string Host, string Owner, string Repo, ProviderKind Provider)
{
    public string? Project { get; init; }
}

/// <summary>A signed-in account on a hosting service.</summary>
public sealed class Account
{
    public required string Host { get; init; }
    public required ProviderKind Provider { get; init; }
}

/// <summary>The signed-in account's own profile.</summary>
public sealed record AccountProfile(string Login, string? DisplayName, string? Email);

/// <summary>One issue of a repository.</summary>
public sealed record IssueInfo(int Number, string Title, string State, string Author, string Url);

/// <summary>A repository just created on a provider, with the URL to add as its remote.</summary>
public sealed record PublishedRepository(string Owner, string Name, string CloneUrl, string WebUrl);
