using MimeVik.Core.Git;

// GIT_CONFIG_GLOBAL and PATH are the process's own, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MimeVik.Core.Tests;

/// <summary>
/// A temporary folder with its own global git config (a user, and a <c>store</c> credential helper
/// whose file lies in the folder), set as GIT_CONFIG_GLOBAL while it lives. Repo is a repository in it.
/// </summary>
internal sealed class TempGit : IDisposable
{
    public string Dir { get; } = Directory.CreateTempSubdirectory("mimevik-").FullName;

    public string Repo => Path.Combine(Dir, "repo");

    public TempGit()
    {
        var config = Path.Combine(Dir, "gitconfig");
        File.WriteAllText(config, "[user]\n\tname = Test\n\temail = test@example.com\n" +
            $"[credential]\n\thelper = store --file={Path.Combine(Dir, "credentials")}\n");
        Environment.SetEnvironmentVariable("GIT_CONFIG_GLOBAL", config);
        Environment.SetEnvironmentVariable("GIT_CONFIG_NOSYSTEM", "1");
        Directory.CreateDirectory(Repo);
    }

    /// <summary>Runs git in Repo and returns its trimmed output; a failure fails the test.</summary>
    public string Git(params string[] args)
    {
        var (code, output, error) = GitRepository.RunAsync(Repo, args).GetAwaiter().GetResult();
        Assert.True(code == 0, $"git {string.Join(' ', args)}: {error}");
        return output.Trim();
    }

    /// <summary>Writes a file in Repo and commits it on the current branch.</summary>
    public void Commit(string file, string text)
    {
        File.WriteAllText(Path.Combine(Repo, file), text);
        Git("add", file);
        Git("commit", "-m", $"Write {file}");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GIT_CONFIG_GLOBAL", null);
        Directory.Delete(Dir, recursive: true);
    }
}
