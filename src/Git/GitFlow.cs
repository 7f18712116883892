namespace MimeVik.Core.Git;

/// <summary>
/// The git-flow workflow layered over <see cref="GitRepository"/>. Git has no native flow support, so
/// this reads and writes a small amount of repository config and then runs the same branch, merge and
/// tag operations a flow tool would. Layout is stored in <c>gitflow.*</c>, which is what CLI
/// <c>git flow</c> reads too, so both can work on one repository.
/// </summary>
public sealed class GitFlow
{
    private readonly GitRepository _repo;
    public GitFlow(GitRepository repo) => _repo = repo;

    /// <summary>The flow layout configured for this repository, or null when git-flow isn't in use here.</summary>
    public async Task<GitFlowConfig?> GetConfigAsync(CancellationToken ct = default)
    {
        var main = await _repo.GetConfigAsync("gitflow.branch.master", ct).ConfigureAwait(false);
        var develop = await _repo.GetConfigAsync("gitflow.branch.develop", ct).ConfigureAwait(false);
        // Both branch keys must be set, because they are what mark the repository as using flow; a
        // missing prefix only falls back to its default.
        if (string.IsNullOrEmpty(main) || string.IsNullOrEmpty(develop)) return null;
        async Task<string> Get(string key, string fallback) =>
            await _repo.GetConfigAsync("gitflow.prefix." + key, ct).ConfigureAwait(false) ?? fallback;
        return new GitFlowConfig(main, develop,
            await Get("feature", "feature/"),
            await Get("release", "release/"),
            await Get("hotfix", "hotfix/"),
            await Get("versiontag", ""));
    }

    /// <summary>Writes the layout to config. Creates the develop branch when it doesn't exist yet.</summary>
    public async Task InitAsync(GitFlowConfig c, CancellationToken ct = default)
    {
        // The develop branch is created from main further down, so main has to exist before any
        // config is written.
        if (await _repo.ResolveAsync($"refs/heads/{c.Main}", ct).ConfigureAwait(false) is null)
            throw new InvalidOperationException(
                $"The branch \"{c.Main}\" doesn't exist. Make a first commit, or pick the existing main branch.");

        await _repo.SetConfigAsync("gitflow.branch.master", c.Main, false, ct).ConfigureAwait(false);
        await _repo.SetConfigAsync("gitflow.branch.develop", c.Develop, false, ct).ConfigureAwait(false);
        await _repo.SetConfigAsync("gitflow.prefix.feature", c.FeaturePrefix, false, ct).ConfigureAwait(false);
        await _repo.SetConfigAsync("gitflow.prefix.release", c.ReleasePrefix, false, ct).ConfigureAwait(false);
        await _repo.SetConfigAsync("gitflow.prefix.hotfix", c.HotfixPrefix, false, ct).ConfigureAwait(false);
        // Always written as "support/" even though the config has no support prefix, so CLI git
        // flow finds the key it reads.
        await _repo.SetConfigAsync("gitflow.prefix.support", "support/", false, ct).ConfigureAwait(false);
        await _repo.SetConfigAsync("gitflow.prefix.versiontag", c.TagPrefix, false, ct).ConfigureAwait(false);

        // An existing develop is left as it is; only a missing one is created from main.
        if (await _repo.ResolveAsync($"refs/heads/{c.Develop}", ct).ConfigureAwait(false) is null)
            await _repo.CreateBranchAsync(c.Develop, c.Main, false, ct).ConfigureAwait(false);
    }

    /// <summary>Starts a new branch for <paramref name="kind"/>: a hotfix off main, a feature or release off develop.</summary>
    public async Task<string> StartAsync(GitFlowConfig c, FlowKind kind, string name, CancellationToken ct = default)
    {
        // Only the name is trimmed, so with prefix "feature/" the name " login " gives
        // "feature/login".
        var branch = c.PrefixFor(kind) + name.Trim();
        var basis = kind == FlowKind.Hotfix ? c.Main : c.Develop;
        await _repo.CreateBranchAsync(branch, basis, true, ct).ConfigureAwait(false);
        return branch;
    }

    /// <summary>
    /// Finishes a flow branch. Release and hotfix branches are merged into main and tagged there first.
    /// Every kind is then merged back into develop, and the branch is deleted when asked.
    /// </summary>
    public async Task<OperationOutcome> FinishAsync(GitFlowConfig c, FlowKind kind,
        string name, bool deleteBranch, string tagMessage, CancellationToken ct = default)
    {
        // Unlike StartAsync the name is not trimmed, so it must match the branch exactly.
        var branch = c.PrefixFor(kind) + name;
        // Release and hotfix branches are merged into main and tagged there.
        if (kind != FlowKind.Feature)
        {
            await _repo.SwitchAsync(c.Main, ct).ConfigureAwait(false);
            var res = await _repo.MergeAsync(branch, noFastForward: true, ct: ct).ConfigureAwait(false);
            // Returns while main is still checked out mid-merge, and before any tag or develop
            // merge, so the caller resolves and then finishes the remaining steps.
            if (res.HasConflicts) return res;

            var tag = c.TagPrefix + name;
            // An existing tag is kept untouched, so finishing again after a conflict doesn't fail
            // on the tag.
            if (await _repo.ResolveAsync($"refs/tags/{tag}", ct).ConfigureAwait(false) is null)
            {
                // A blank message falls back to kind and name, e.g. "Release 1.4".
                var msg = string.IsNullOrWhiteSpace(tagMessage) ? $"{kind} {name}" : tagMessage;
                await _repo.CreateTagAsync(tag, "HEAD", msg, ct).ConfigureAwait(false);
            }
        }

        await _repo.SwitchAsync(c.Develop, ct).ConfigureAwait(false);
        // Merges the branch itself rather than main, so develop also gets any commits made on the
        // release or hotfix branch.
        var merged = await _repo.MergeAsync(branch, noFastForward: true, ct: ct).ConfigureAwait(false);
        if (merged.HasConflicts) return merged;

        // Runs only after both merges succeed, so a conflict never loses the branch.
        if (deleteBranch) await _repo.DeleteBranchAsync(branch, false, ct).ConfigureAwait(false);
        return OperationOutcome.Ok($"Finished {branch}.");
    }
}
