/*
 * Feeds fixed git output to BisectStep.Parse, BlameParser.Parse and GitCommandException and checks
 * the parsed fields, without running git. The bisect cases cover the found line, the step counts
 * and plain messages; the blame case covers metadata shared by the lines of one commit; the
 * exception cases cover how the message is cut down from git's output and how FriendlyHint and the
 * Is flags are matched.
 */
using MimeVik.Core.Git;

namespace MimeVik.Core.Tests;

public sealed class GitOutputTests
{
    private const string Sha = "0123456789abcdef0123456789abcdef01234567";

    [Fact]
    public void BisectStepReadsTheFoundCommitAndTheStepsLeft()
    {
        var found = BisectStep.Parse(
            $"Bisecting: 0 revisions left to test after this (roughly 0 steps)\n{Sha} is the first bad commit\n", true);
        // A line that starts with a sha and then "is the first bad commit" sets Found and
        // FirstBadSha; the counts come from the Bisecting: line.
        Assert.Equal((true, Sha, 0, 0), (found.Found, found.FirstBadSha, found.RevisionsLeft, found.StepsLeft));

        var left = BisectStep.Parse("Bisecting: 12 revisions left to test after this (roughly 4 steps)\n[abc] Fix\n", true);
        Assert.Equal((false, null, 12, 4), (left.Found, left.FirstBadSha, left.RevisionsLeft, left.StepsLeft));
        // Message is the whole output without its trailing newline.
        Assert.Equal("Bisecting: 12 revisions left to test after this (roughly 4 steps)\n[abc] Fix", left.Message);
    }

    [Fact]
    public void BisectStepCountsOnlyALineThatStartsWithTheFoundPhraseAndKeepsOtherOutput()
    {
        // Here the phrase sits inside a commit subject, not at the start of a line, so nothing is
        // found; singular revision and step still parse as 1.
        var quoted = BisectStep.Parse(
            "Bisecting: 1 revision left to test after this (roughly 1 step)\n[abc] Revert \"deadbeef is the first bad commit\"", true);
        Assert.Equal((false, 1, 1), (quoted.Found, quoted.RevisionsLeft, quoted.StepsLeft));

        // With false as the second argument, the trimmed output gets a git: prefix; with true, it
        // is kept as it is.
        Assert.Equal(new BisectStep(false, null, null, null, "git: fatal: bad revision 'x'"),
            BisectStep.Parse("  fatal: bad revision 'x'\n", false));
        Assert.Equal(new BisectStep(false, null, null, null, "We are not bisecting."),
            BisectStep.Parse("We are not bisecting.\n", true));
    }

    [Fact]
    public void BlameParserSharesEachCommitsMetadataAcrossItsLines()
    {
        var zeros = new string('0', 40);
        var porcelain =
            $"{Sha} 1 1 2\r\nauthor Ann Lee\r\nauthor-mail <ann@example.com>\r\nauthor-time 1700000000\r\n" +
            "author-tz +0000\r\nsummary First version\r\nfilename f.txt\r\n\tline one\r\n" +
            $"{Sha} 2 2\r\n\tline two\r\n" +
            "abc1234 3 3 1\r\n\tignored: the header's sha is short\r\n" +
            $"{zeros} 4 4 1\r\nauthor Not Committed Yet\r\nauthor-mail <not.committed.yet>\r\n" +
            "author-time 1700000100\r\nsummary Version of f.txt from f.txt\r\nfilename f.txt\r\n\t\r\n";

        var lines = BlameParser.Parse(porcelain);

        Assert.Equal([1, 2, 4], lines.Select(l => l.LineNumber));
        var second = lines[1];
        Assert.Equal((Sha, "line two", "Ann Lee", "ann@example.com", "First version"),
            (second.Sha, second.Text, second.Author, second.AuthorEmail, second.Summary));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000), second.AuthorTime);
        Assert.False(second.IsUncommitted);
        Assert.True(lines[2].IsUncommitted);
        Assert.Equal("", lines[2].Text);
    }

    [Fact]
    public void GitCommandExceptionKeepsTheLastTenMeaningfulLines()
    {
        // Progress lines, the blank line and the hint: line are dropped; of the eleven error
        // lines, only the last ten, 2 to 11, make up the message.
        var output = "Enumerating objects: 5, done.\nremote: Counting objects: 100% (3/3), done.\n" +
                     "Writing objects:  50% (1/2)\r\n\nhint: Updates were rejected\n" +
                     string.Concat(Enumerable.Range(1, 11).Select(i => $"error {i}\n"));

        var e = new GitCommandException(["push"], 1, output);

        Assert.Equal(string.Join("\n", Enumerable.Range(2, 10).Select(i => $"error {i}")), e.Message);
        Assert.Equal(output, e.GitOutput);
        // When no meaningful line is left, the message falls back to the exit code.
        Assert.Equal("git exited with code 128.", new GitCommandException(["fetch"], 128, "hint: x\n\n").Message);
        // Leading spaces are trimmed from the lines that are kept.
        Assert.Equal("To host:x.git\n! [rejected] main -> main (fetch first)",
            new GitCommandException(["push"], 1, "To host:x.git\n ! [rejected] main -> main (fetch first)\n").Message);
    }

    [Fact]
    public void GitCommandExceptionHintsAndClassifiesCommonFailures()
    {
        static GitCommandException Fail(string output) => new(["push"], 1, output);

        Assert.StartsWith("A file in these commits is bigger",
            Fail("remote: error: GH001: Large files detected.\nerror: RPC failed; HTTP 400").FriendlyHint);
        Assert.StartsWith("The connection dropped", Fail("fatal: the remote end hung up unexpectedly").FriendlyHint);
        Assert.StartsWith("The server says the repository doesn't exist", Fail("remote: Repository not found.").FriendlyHint);
        Assert.StartsWith("There is nothing to push", Fail("error: src refspec main does not match any").FriendlyHint);
        Assert.StartsWith("Couldn't reach the server", Fail("fatal: unable to access: Could not resolve host: x").FriendlyHint);
        Assert.StartsWith("This branch is protected", Fail("remote: error: GH006: Protected branch update failed").FriendlyHint);
        // "is ambiguous" matches no hint, unlike "does not match any" above, so FriendlyHint is
        // null.
        Assert.Null(Fail("error: src refspec main is ambiguous").FriendlyHint);

        Assert.True(Fail("fatal: Authentication failed for 'https://x/'").IsAuthenticationFailure);
        Assert.True(Fail("CONFLICT (content): Merge conflict in a.txt").IsConflict);
        Assert.True(Fail(" ! [rejected]        main -> main (non-fast-forward)").IsNonFastForward);
        var plain = Fail("fatal: not a git repository");
        Assert.False(plain.IsAuthenticationFailure || plain.IsConflict || plain.IsNonFastForward);
    }
}
