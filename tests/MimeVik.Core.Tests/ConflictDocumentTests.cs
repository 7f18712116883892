/*
 * Checks how ConflictDocument parses conflict-marker text into common segments and hunks, renders
 * it back with chosen resolutions, maps a choice to lines in LinesFor, and proposes lines, a
 * reason and a confidence flag in Suggest. Hunk builds a ConflictHunk directly, so LinesFor and
 * Suggest run without parsing.
 */
using MimeVik.Core.Git;

namespace MimeVik.Core.Tests;

public sealed class ConflictDocumentTests
{
    private static ConflictHunk Hunk(string[] ours, string[]? @base, string[] theirs) => new(0, ours, @base, theirs);

    [Fact]
    public void ParsesHunksAndRendersTheChosenSidesBack()
    {
        // Two conflicts in CRLF text; the first has a base section between the ||||||| line and
        // the ======= line.
        var doc = ConflictDocument.Parse(
            "a\r\n<<<<<<< HEAD\r\nours\r\n||||||| merged common ancestors\r\nbase\r\n=======\r\ntheirs\r\n>>>>>>> topic\r\n" +
            "b\r\n<<<<<<< HEAD\r\nx\r\n=======\r\ny\r\n>>>>>>> topic\r\n");

        Assert.Equal(2, doc.ConflictCount);
        var first = doc.Hunks.First();
        Assert.Equal(["ours"], first.Ours);
        Assert.Equal(["base"], first.Base!);
        Assert.Equal(["theirs"], first.Theirs);

        // Resolutions are keyed by hunk order: hunk 0 takes theirs, while unresolved hunk 1 is
        // written back with markers named by the given labels, and CRLF is kept.
        Assert.Equal("a\r\ntheirs\r\nb\r\n<<<<<<< mine\r\nx\r\n=======\r\ny\r\n>>>>>>> incoming\r\n",
            doc.Render(new Dictionary<int, ConflictResolution> { [0] = new(ConflictChoice.Theirs) }, "mine", "incoming"));
        // Without labels, an unresolved hunk gets ours, base and theirs as marker names instead of
        // the parsed HEAD and topic; TheirsThenOurs puts y before x.
        Assert.Equal("a\r\n<<<<<<< ours\r\nours\r\n||||||| base\r\nbase\r\n=======\r\ntheirs\r\n>>>>>>> theirs\r\nb\r\ny\r\nx\r\n",
            doc.Render(new Dictionary<int, ConflictResolution> { [1] = new(ConflictChoice.TheirsThenOurs) }));
    }

    [Fact]
    public void ParseKeepsWhatIsNotAWholeConflictAsText()
    {
        // Eight '<' characters, a separator with trailing text and >>>>>>>x with no space are not
        // markers, so the conflict opened by <<<<<<< HEAD never closes and every line stays common
        // text.
        var doc = ConflictDocument.Parse("<<<<<<<< eight\n<<<<<<< HEAD\nmine\n======= not a separator\n=======\nyours\n>>>>>>>x\n");
        Assert.Equal(0, doc.ConflictCount);
        Assert.Equal(["<<<<<<<< eight", "<<<<<<< HEAD", "mine", "======= not a separator", "=======", "yours", ">>>>>>>x"],
            doc.Segments.OfType<CommonSegment>().SelectMany(s => s.Lines));

        // An opener and a base section with no separator or closer also render back unchanged.
        var lone = "a\n<<<<<<< HEAD\nmine\n||||||| base\nold\n";
        Assert.Equal(lone, ConflictDocument.Parse(lone).Render(new Dictionary<int, ConflictResolution>()));

        // Bare seven-character markers count, and a last line with no newline renders without one.
        var noNewline = ConflictDocument.Parse("<<<<<<<\nm\n=======\nt\n>>>>>>>");
        Assert.Equal("m", noNewline.Render(new Dictionary<int, ConflictResolution> { [0] = new(ConflictChoice.Ours) }));
    }

    [Fact]
    public void ResolutionsGiveTheirLines()
    {
        var h = Hunk(["a"], null, ["b"]);
        Assert.Equal(["a", "b"], ConflictDocument.LinesFor(h, new(ConflictChoice.OursThenTheirs))!);
        Assert.Equal(["a", "b"], ConflictDocument.LinesFor(h, new(ConflictChoice.Suggested))!);
        Assert.Equal(["c"], ConflictDocument.LinesFor(h, new(ConflictChoice.Custom, ["c"]))!);
        // Custom with no lines gives an empty list, whereas None and a null resolution give null,
        // meaning the hunk is left unresolved.
        Assert.Empty(ConflictDocument.LinesFor(h, new(ConflictChoice.Custom))!);
        Assert.Null(ConflictDocument.LinesFor(h, new(ConflictChoice.None)));
        Assert.Null(ConflictDocument.LinesFor(h, null));
    }

    [Fact]
    public void SuggestKeepsTheOneChangedSideOrTheSameChangeOnce()
    {
        // Sides that match once leading and trailing spaces are trimmed count as the same change,
        // and ours is kept. In the next case, base " x = 0;" matches ours after trimming, so only
        // theirs changed.
        var same = ConflictDocument.Suggest(Hunk(["  x = 1;"], ["x = 0;"], ["x = 1;  "]));
        Assert.Equal(["  x = 1;"], same.Lines);
        Assert.True(same.Confident);
        Assert.StartsWith("Both sides made the same change", same.Reason);

        var incoming = ConflictDocument.Suggest(Hunk(["x = 0;"], [" x = 0;"], ["x = 2;"]));
        Assert.Equal(["x = 2;"], incoming.Lines);
        Assert.Equal("Only the incoming side changed these lines, so its version is used.", incoming.Reason);

        var yours = ConflictDocument.Suggest(Hunk(["x = 3;"], ["x = 0;"], ["x = 0;"]));
        Assert.Equal(["x = 3;"], yours.Lines);
        Assert.Equal("Only your side changed these lines, so your version is used.", yours.Reason);
    }

    [Fact]
    public void SuggestMergesTwoEditsAndSaysHowSureItIs()
    {
        var added = ConflictDocument.Suggest(Hunk(["a"], null, ["b"]));
        Assert.Equal(["a", "b"], added.Lines);
        Assert.Equal(("Both sides added different lines. Keeping both, yours first.", true), (added.Reason, added.Confident));

        // " k" matches ours' "k" after trimming, so it is kept once, ahead of both additions.
        var shared = ConflictDocument.Suggest(Hunk(["k", "a"], ["k"], [" k", "b"]));
        Assert.Equal(["k", "a", "b"], shared.Lines);
        Assert.Equal(("Keeping both changes. Lines that appear on both sides are kept once.", true), (shared.Reason, shared.Confident));

        // Each side replacing the base line "gone" differently, an empty base rather than none,
        // and six changed lines on each side all lower confidence.
        Assert.False(ConflictDocument.Suggest(Hunk(["k", "a"], ["k", "gone"], ["k", "b"])).Confident);
        Assert.False(ConflictDocument.Suggest(Hunk(["a"], [], ["b"])).Confident);
        var many = Enumerable.Range(0, 6).Select(i => $"line {i}").ToArray();
        Assert.False(ConflictDocument.Suggest(Hunk(many, null, [.. many.Select(l => l + "!")])).Confident);
    }
}
