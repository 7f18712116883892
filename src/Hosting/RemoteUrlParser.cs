namespace MimeVik.Core.Hosting;

public static class RemoteUrlParser
{
    public static string? HostOf(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var (host, _) = Split(url.Trim());
        return host;
    }

    /// <summary>Username embedded in an https remote, or null when there is none.</summary>
    public static string? UserOf(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var scheme = url.IndexOf("://", StringComparison.Ordinal);
        if (scheme < 0) return null;
        var rest = url[(scheme + 3)..];
        var slash = rest.IndexOf('/');
        var authority = slash < 0 ? rest : rest[..slash];
        var at = authority.LastIndexOf('@');
        // An authority such as "@host", with an empty user, gives null. A password after the first
        // colon is dropped and percent escapes are decoded, so "me%40x:tok@host" gives "me@x".
        if (at <= 0) return null;
        var user = authority[..at];
        var colon = user.IndexOf(':');
        if (colon >= 0) user = user[..colon];
        return Uri.UnescapeDataString(user);
    }

    public static bool IsHttps(string url)
        => url != null && (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                           || url.StartsWith("http://", StringComparison.OrdinalIgnoreCase));

    public static RemoteLocation? Parse(string url, IEnumerable<Account>? accounts = null)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var (host, path) = Split(url.Trim());
        if (host is null || path is null) return null;

        // For example, the path "/owner/repo.git/" becomes "owner/repo".
        path = path.Trim('/');
        if (path.EndsWith(".git", StringComparison.OrdinalIgnoreCase))
            path = path[..^4];

        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var provider = Detect(host, accounts);

        if (provider is ProviderKind.AzureDevOps)
        {
            // Split has already lowercased the host. For org.visualstudio.com/Proj/_git/repo, the
            // organization is the host's first label, the project is the segment before _git and
            // the repo is the segment after it.
            if (host.EndsWith(".visualstudio.com") && !host.StartsWith("vs-ssh."))
            {
                // https://org.visualstudio.com/Proj/_git/repo
                var org = host[..host.IndexOf('.')];
                var idxV = Array.IndexOf(segments, "_git");
                return idxV >= 1 && idxV + 1 < segments.Length
                    ? new RemoteLocation("dev.azure.com", org, segments[idxV + 1], provider) { Project = segments[idxV - 1] }
                    : null;
            }

            if (segments.Length >= 4 && segments[0] == "v3") // vs-ssh.visualstudio.com ssh path
                return new RemoteLocation("dev.azure.com", segments[1], segments[3], provider) { Project = segments[2] };

            var idx = Array.IndexOf(segments, "_git");
            // dev.azure.com paths need org, project, _git and repo in that order; idx >= 2 leaves
            // room for both the org and the project.
            return idx >= 2 && idx + 1 < segments.Length
                ? new RemoteLocation("dev.azure.com", segments[0], segments[idx + 1], provider) { Project = segments[idx - 1] }
                : null;
        }

        if (segments.Length < 2) return null;
        var repo = segments[^1];
        // Everything before the last segment is the owner, so "group/sub/repo" yields the owner
        // "group/sub".
        var owner = string.Join('/', segments[..^1]);

        return new RemoteLocation(host, owner, repo, provider);
    }

    public static ProviderKind Detect(string host, IEnumerable<Account>? accounts = null)
    {
        host = host.ToLowerInvariant();

        if (host is "github.com" or "ssh.github.com") return ProviderKind.GitHub;
        if (host is "gitlab.com" or "altssh.gitlab.com") return ProviderKind.GitLab;
        if (host is "bitbucket.org" or "altssh.bitbucket.org") return ProviderKind.Bitbucket;
        if (host is "dev.azure.com" or "ssh.dev.azure.com" || host.EndsWith(".visualstudio.com")) return ProviderKind.AzureDevOps;
        if (host is "codeberg.org" or "gitea.com") return ProviderKind.Gitea;

        // Known public hosts are matched before any account. An account's provider applies only to
        // other hosts, and only after that do substrings of the host name decide.
        var account = accounts?.FirstOrDefault(a => string.Equals(a.Host, host, StringComparison.OrdinalIgnoreCase));
        if (account is not null) return account.Provider;

        if (host.Contains("gitlab")) return ProviderKind.GitLab;
        if (host.Contains("github")) return ProviderKind.GitHubEnterprise;
        if (host.Contains("gitea") || host.Contains("forgejo")) return ProviderKind.Gitea;
        return ProviderKind.Generic;
    }

    /// <summary>The host a credential is stored under — ssh endpoints fold back into theirs.</summary>
    public static string CredentialHost(string host)
    {
        var h = host.ToLowerInvariant();
        return h switch
        {
            "ssh.github.com" => "github.com",
            "altssh.gitlab.com" => "gitlab.com",
            "altssh.bitbucket.org" => "bitbucket.org",
            "ssh.dev.azure.com" => "dev.azure.com",
            _ when h.StartsWith("vs-ssh.") => "dev.azure.com",
            _ => h
        };
    }

    /// <summary>Splits a remote url into its host and the path after it, or null for both.</summary>
    private static (string? Host, string? Path) Split(string url)
    {
        var scheme = url.IndexOf("://", StringComparison.Ordinal);
        if (scheme > 0)
        {
            var rest = url[(scheme + 3)..];
            var slash = rest.IndexOf('/');
            var authority = slash < 0 ? rest : rest[..slash];
            var path = slash < 0 ? "" : rest[slash..];

            var at = authority.LastIndexOf('@');
            if (at >= 0) authority = authority[(at + 1)..];

            // Strips the port, but not a colon inside a bracketed IPv6 literal, which belongs to the
            // address.
            var colon = authority.LastIndexOf(':');
            if (colon > 0 && colon > authority.LastIndexOf(']')) authority = authority[..colon];

            return (authority.ToLowerInvariant(), path);
        }

        var pathColon = url.IndexOf(':');
        if (pathColon > 1 && !url.Contains('\\'))
        {
            var head = url[..pathColon];
            var user = head.LastIndexOf('@');
            return ((user >= 0 ? head[(user + 1)..] : head).ToLowerInvariant(), url[(pathColon + 1)..]);
        }

        return (null, null);
    }
}
