/*
 * Runs GitFlow and GitRepository against a real repository that starts on main with one commit of
 * app.txt. Each test sets up git-flow with a config whose tag prefix is v, then starts or finishes
 * branches and checks refs, file contents and the current branch through git itself. The last test
 * checks how GitRepository reports a failing command and a git executable that can't be found.
 */
using MimeVik.Core.Git;

namespace MimeVik.Core.Tests;

public sealed class GitFlowTests : IDisposable
{
    private readonly TempGit _git = new();
    private readonly GitRepository _repo;
    private readonly GitFlow _flow;
    /// <summary>
    /// with copies the defaults and changes only the tag prefix, which the release test's v1.4 tag
    /// depends on.
    /// </summary>
    private readonly GitFlowConfig _config = GitFlowConfig.Default("main") with { TagPrefix = "v" };

    public GitFlowTests()
    {
        _git.Git("init", "-b", "main");
        _git.Commit("app.txt", "one\n");
        _repo = new GitRepository(_git.Repo);
        _flow = new GitFlow(_repo);
    }

    public void Dispose() => _git.Dispose();

    [Fact]
    public async Task InitWritesTheLayoutAndCreatesDevelopFromMain()
    {
        Assert.Null(await _flow.GetConfigAsync());

        await _flow.InitAsync(_config);

        Assert.Equal(_config, await _flow.GetConfigAsync());
        Assert.Equal("support/", _git.Git("config", "gitflow.prefix.support"));
        // develop starts at main's commit, and init leaves main checked out.
        Assert.Equal(await _repo.ResolveAsync("main"), await _repo.ResolveAsync("develop"));
        Assert.Equal("main", _git.Git("branch", "--show-current"));
    }

    [Fact]
    public async Task InitWithoutTheMainBranchThrowsAndWritesNothing()
    {
        // trunk doesn't exist here; the null config afterwards shows the branch is checked before
        // any gitflow key is written.
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => _flow.InitAsync(GitFlowConfig.Default("trunk")));

        Assert.Equal("The branch \"trunk\" doesn't exist. Make a first commit, or pick the existing main branch.", e.Message);
        Assert.Null(await _flow.GetConfigAsync());
    }

    [Fact]
    public async Task StartBranchesAFeatureOffDevelopAndAHotfixOffMain()
    {
        await _flow.InitAsync(_config);
        _git.Git("switch", "develop");
        // The extra commit makes develop differ from main, so the HEAD checks below tell which
        // base each start used.
        _git.Commit("develop.txt", "work\n");

        // The name is trimmed before the prefix is added.
        Assert.Equal("feature/login", await _flow.StartAsync(_config, FlowKind.Feature, " login "));
        Assert.Equal("feature/login", _git.Git("branch", "--show-current"));
        Assert.Equal(await _repo.ResolveAsync("develop"), await _repo.ResolveAsync("HEAD"));

        Assert.Equal("hotfix/1.0.1", await _flow.StartAsync(_config, FlowKind.Hotfix, "1.0.1"));
        Assert.Equal(await _repo.ResolveAsync("main"), await _repo.ResolveAsync("HEAD"));
    }

    [Fact]
    public async Task FinishingAFeatureMergesItIntoDevelopAndDeletesIt()
    {
        await _flow.InitAsync(_config);
        await _flow.StartAsync(_config, FlowKind.Feature, "login");
        _git.Commit("login.txt", "login\n");

        var outcome = await _flow.FinishAsync(_config, FlowKind.Feature, "login", deleteBranch: true, "");

        Assert.Equal(OperationOutcome.Ok("Finished feature/login."), outcome);
        Assert.Equal("login", _git.Git("show", "develop:login.txt"));
        Assert.Null(await _repo.ResolveAsync("refs/heads/feature/login"));
        Assert.Null(await _repo.ResolveAsync("main:login.txt"));
    }

    [Fact]
    public async Task FinishingAReleaseMergesIntoMainTagsItAndMergesBackIntoDevelop()
    {
        await _flow.InitAsync(_config);
        await _flow.StartAsync(_config, FlowKind.Release, "1.4");
        _git.Commit("version.txt", "1.4\n");

        // deleteBranch false keeps release/1.4, and the message becomes the subject of the
        // annotated tag.
        var outcome = await _flow.FinishAsync(_config, FlowKind.Release, "1.4", deleteBranch: false, "Ship 1.4");

        Assert.False(outcome.HasConflicts);
        Assert.Equal("tag", _git.Git("cat-file", "-t", "v1.4"));
        Assert.Equal("Ship 1.4", _git.Git("tag", "-l", "--format=%(contents:subject)", "v1.4"));
        // ^{commit} peels the annotated tag to its commit, which must be main's tip after the
        // merge.
        Assert.Equal(await _repo.ResolveAsync("main"), await _repo.ResolveAsync("v1.4^{commit}"));
        Assert.Equal("1.4", _git.Git("show", "main:version.txt"));
        Assert.Equal("1.4", _git.Git("show", "develop:version.txt"));
        Assert.NotNull(await _repo.ResolveAsync("refs/heads/release/1.4"));
    }

    [Fact]
    public async Task AFinishWhoseMergeConflictsReturnsGitsOutputAndKeepsTheBranch()
    {
        await _flow.InitAsync(_config);
        await _flow.StartAsync(_config, FlowKind.Feature, "clash");
        _git.Commit("app.txt", "feature\n");
        _git.Git("switch", "develop");
        _git.Commit("app.txt", "develop\n");

        // app.txt changed on both branches, so the merge into develop stops; the conflict comes
        // back as an outcome, and the branch survives even though deleteBranch is true.
        var outcome = await _flow.FinishAsync(_config, FlowKind.Feature, "clash", deleteBranch: true, "");

        Assert.True(outcome.HasConflicts);
        Assert.Contains("CONFLICT (content): Merge conflict in app.txt", outcome.Output);
        Assert.NotNull(await _repo.ResolveAsync("refs/heads/feature/clash"));
    }

    [Fact]
    public async Task GitRepositoryReportsAFailingCommandAndAGitThatCantStart()
    {
        var failed = await Assert.ThrowsAsync<GitCommandException>(() => _repo.SwitchAsync("no-such-branch"));
        // Arguments holds only what the caller passed, not the -c credential.interactive=false
        // pair that RunAsync puts in front.
        Assert.Equal(["switch", "no-such-branch"], failed.Arguments);
        Assert.Equal(128, failed.ExitCode);
        Assert.Contains("no-such-branch", failed.Message);

        var path = Environment.GetEnvironmentVariable("PATH");
        // With PATH set to a place with no git, Process.Start throws Win32Exception, which
        // RunAsync turns into GitNotFoundException. PATH is process-wide, so the finally block
        // restores it for the other tests.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(_git.Dir, "empty"));
        try
        {
            await Assert.ThrowsAsync<GitNotFoundException>(() => _repo.GetConfigAsync("user.name"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
