using MimeVik.Core.Git;
using MimeVik.Core.Graph;

namespace MimeVik.Core.Tests;

public sealed class GraphLayoutTests
{
    private static CommitInfo C(string sha, params string[] parents) => new() { Sha = sha, Parents = parents };

    [Fact]
    public void LaysOutAMergeInLanesWithAStubForAnUnloadedParent()
    {
        // wt -> m; m merges a and b; both come from c, whose parent isn't loaded.
        var rows = GraphLayout.Build([
            new CommitInfo { Sha = "wt", Parents = ["m"], IsWorkingTree = true },
            C("m", "a", "b"), C("a", "c"), C("b", "c"), C("c", "x")]);

        Assert.Equal([(0, 0, false, true, 1), (0, 0, true, false, 2), (0, 0, false, false, 2), (1, 1, false, false, 2), (0, 0, false, false, 1)],
            rows.Select(r => (r.NodeLane, r.NodeColor, r.IsMerge, r.IsWorkingTree, r.Width)));
        Assert.Equal([new GraphLine(0, 0, 0, GraphLineKind.Outgoing)], rows[0].Lines);
        Assert.Equal([new(0, 0, 0, GraphLineKind.Incoming), new(0, 0, 0, GraphLineKind.Outgoing), new(0, 1, 1, GraphLineKind.Outgoing)],
            rows[1].Lines);
        Assert.Equal([new(0, 0, 0, GraphLineKind.Incoming), new(1, 1, 1, GraphLineKind.PassThrough), new(0, 0, 0, GraphLineKind.Outgoing)],
            rows[2].Lines);
        Assert.Equal([new(1, 1, 1, GraphLineKind.Incoming), new(0, 0, 0, GraphLineKind.PassThrough), new(1, 0, 0, GraphLineKind.Outgoing)],
            rows[3].Lines);
        Assert.Equal([new(0, 0, 0, GraphLineKind.Incoming), new(0, 0, 0, GraphLineKind.Stub)], rows[4].Lines);
    }

    [Fact]
    public void NewLanesCycleThroughTheColoursAndFreedLanesAreReused()
    {
        var roots = GraphLayout.Build([.. Enumerable.Range(0, 13).Select(i => C($"r{i}"))]);
        Assert.Equal([.. Enumerable.Range(0, 12), 0], roots.Select(r => r.NodeColor));
        Assert.All(roots, r => Assert.Equal((0, 1), (r.NodeLane, r.Width)));

        // Lane 0 is free again once p1 ends, and nothing right of m is, so q falls back to lane 0.
        var rows = GraphLayout.Build([C("t1", "p1"), C("t2", "m"), C("p1"), C("m", "p2", "q"), C("p2"), C("q")]);
        Assert.Equal(new GraphLine(1, 0, 2, GraphLineKind.Outgoing), rows[3].Lines[^1]);
        Assert.Equal([0, 1, 0, 1, 1, 0], rows.Select(r => r.NodeLane));
    }
}
