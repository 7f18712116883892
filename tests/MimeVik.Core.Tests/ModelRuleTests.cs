using MimeVik.Core.Git;
using MimeVik.Core.Hosting;

namespace MimeVik.Core.Tests;

public sealed class ModelRuleTests
{
    private static CommitDetails Commit(string message, string signature = "N") => new()
    {
        Sha = "abc", Parents = [], AuthorName = "A", AuthorEmail = "a@x", AuthorDate = DateTimeOffset.UnixEpoch,
        CommitterName = "A", CommitterEmail = "a@x", CommitDate = DateTimeOffset.UnixEpoch, Message = message,
        SignatureStatus = signature,
    };

    [Fact]
    public void CommitDetailsSplitsSubjectFromBodyAndReadsTheSignature()
    {
        var crlf = Commit("fix: parse tags\r\n\r\nThe parser dropped the last one.\r\n");
        Assert.Equal(("fix: parse tags", "The parser dropped the last one."), (crlf.Subject, crlf.Body));
        Assert.Equal(("", ""), (Commit("").Subject, Commit("").Body));
        Assert.Equal("", Commit("only a subject").Body);

        Assert.False(crlf.IsSigned);
        Assert.All(new[] { "G", "U", "X", "Y", "R", "E" }, s => Assert.True(Commit("m", s).IsSigned));
        Assert.False(Commit("m", "B").IsSigned);
        Assert.False(Commit("m", "g").IsSigned);
    }

    [Fact]
    public void FileDiffCountsAddedAndRemovedLinesOnly()
    {
        var diff = new FileDiff { Path = "a.txt" };
        foreach (var kinds in new[] { new[] { DiffLineKind.Context, DiffLineKind.Added, DiffLineKind.Removed },
                                      new[] { DiffLineKind.Added, DiffLineKind.NoNewline } })
        {
            var hunk = new DiffHunk { Header = "" };
            hunk.Lines.AddRange(kinds.Select(k => new DiffLine { Kind = k, Text = "" }));
            diff.Hunks.Add(hunk);
        }

        Assert.Equal((2, 1), (diff.Additions, diff.Deletions));
        Assert.Equal((0, 0), (new FileDiff { Path = "b.png", IsBinary = true }.Additions, new FileDiff { Path = "b.png" }.Deletions));
    }

    [Fact]
    public void GitRefSplitsARemoteBranchAtItsFirstSlash()
    {
        var remote = new GitRef { FullName = "refs/remotes/origin/feature/x", Sha = "1", Kind = RefKind.RemoteBranch, Name = "origin/feature/x" };
        Assert.Equal(("origin", "feature/x", "1", "origin/feature/x"), (remote.RemoteName, remote.BranchPart, remote.TargetSha, remote.ToString()));

        var local = new GitRef { FullName = "refs/heads/feature/x", Sha = "1", Kind = RefKind.LocalBranch, Name = "feature/x" };
        Assert.Equal((null, "feature/x"), (local.RemoteName, local.BranchPart));

        var tag = new GitRef { FullName = "refs/tags/v1", Sha = "tag-object", Kind = RefKind.Tag, Name = "v1", PeeledSha = "commit" };
        Assert.Equal("commit", tag.TargetSha);
    }

    [Fact]
    public void GitFlowConfigClassifiesBranchesByPrefix()
    {
        var flow = GitFlowConfig.Default("main");
        Assert.Equal((FlowKind.Feature, "login/form"), flow.Classify("feature/login/form"));
        Assert.Equal((FlowKind.Release, "1.4"), flow.Classify("release/1.4"));
        Assert.Equal((FlowKind.Hotfix, "1.4.1"), flow.Classify("hotfix/1.4.1"));
        Assert.Null(flow.Classify("feature/"));
        Assert.Null(flow.Classify("Feature/login"));
        Assert.Null(flow.Classify("main"));

        var overlapping = flow with { FeaturePrefix = "", ReleasePrefix = "r/", HotfixPrefix = "r/x/" };
        Assert.Equal((FlowKind.Release, "x/y"), overlapping.Classify("r/x/y"));
        Assert.Null(overlapping.Classify("login"));
    }

    [Fact]
    public void HostingResultsReadTheirStatus()
    {
        Assert.True(new PrReview("a", "approved", "", null).IsApproval);
        Assert.True(new PrReview("a", "changes_requested", "", null).IsChangesRequested);
        var comment = new PrReview("a", "COMMENTED", "", null);
        Assert.False(comment.IsApproval || comment.IsChangesRequested);

        var expired = new HostingApiException(401, "Sign in again.");
        Assert.Equal((true, false, "Sign in again."), (expired.IsUnauthorized, expired.IsForbidden, expired.Message));
        Assert.Equal((false, true), (new HostingApiException(403, "").IsUnauthorized, new HostingApiException(403, "").IsForbidden));
    }
}
