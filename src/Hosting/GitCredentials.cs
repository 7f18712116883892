using MimeVik.Core.Git;

namespace MimeVik.Core.Hosting;

/// <summary>A user name and the secret (password or token) that git's credential store holds for it.</summary>
public sealed class GitCredential
{
    public required string UserName { get; init; }
    public required string Secret { get; init; }
}

/// <summary>
/// The credential store, through <c>git credential fill|approve|reject</c> for https on a host, so
/// whatever helper the user's git is set up with keeps the secrets.
/// </summary>
public static class GitCredentials
{
    /// <summary>
    /// The stored credential for <paramref name="host"/> (and <paramref name="user"/>, when given).
    /// When not <paramref name="interactive"/> nothing prompts, and a credential that no helper
    /// holds gives null.
    /// </summary>
    public static async Task<GitCredential?> FillAsync(string host, bool interactive, string? user = null,
        CancellationToken ct = default)
    {
        var (code, output, _) = await GitRepository.RunAsync(null, ["credential", "fill"],
            Describe(host, user, null), interactive, ct).ConfigureAwait(false);
        if (code != 0) return null;
        string? userName = user, secret = null;
        foreach (var line in output.Split('\n'))
        {
            if (line.StartsWith("username=", StringComparison.Ordinal)) userName = line["username=".Length..];
            else if (line.StartsWith("password=", StringComparison.Ordinal)) secret = line["password=".Length..];
        }
        return secret is null ? null : new GitCredential { UserName = userName ?? "", Secret = secret };
    }

    /// <summary>Stores <paramref name="secret"/> for <paramref name="user"/> on <paramref name="host"/>.</summary>
    public static Task ApproveAsync(string host, string user, string secret, CancellationToken ct = default) =>
        GitRepository.RunCheckedAsync(null, ["credential", "approve"], ct, Describe(host, user, secret));

    /// <summary>Erases what is stored for <paramref name="user"/> on <paramref name="host"/>.</summary>
    public static Task RejectAsync(string host, string user, CancellationToken ct = default) =>
        GitRepository.RunCheckedAsync(null, ["credential", "reject"], ct, Describe(host, user, null));

    private static string Describe(string host, string? user, string? secret) =>
        $"protocol=https\nhost={host}\n" +
        (user is null ? "" : $"username={user}\n") +
        (secret is null ? "" : $"password={secret}\n") + "\n";
}
