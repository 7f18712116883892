using MimeVik.Core.Git;

namespace MimeVik.Core.Graph;

/// <summary>
/// Color is an index below MaxColors, not a drawable colour.
/// </summary>
public readonly record struct GraphLine(int FromLane, int ToLane, int Color, GraphLineKind Kind);

public sealed class GraphRow
{
    public int NodeLane { get; init; }

    public int NodeColor { get; init; }

    public bool IsMerge { get; init; }

    public bool IsWorkingTree { get; init; }

    /// <summary>Number of lanes the row needs.</summary>
    public int Width { get; init; }

    /// <summary>
    /// Everything to draw in the row's band: lines coming in from above first, then the
    /// lines passing through, then the lines going down and the stubs for parents the
    /// loaded history doesn't reach.
    /// </summary>
    public required GraphLine[] Lines { get; init; }
}

/// <summary>
/// Lays commits out into lanes in the order given, first-parent along each lane.
/// Parents that the loaded history doesn't reach get a stub.
/// </summary>
public static class GraphLayout
{
    /// <summary>
    /// Colours cycle, so the thirteenth new lane reuses colour 0.
    /// </summary>
    public const int MaxColors = 12;

    public static List<GraphRow> Build(IReadOnlyList<CommitInfo> commits)
    {
        var loaded = new HashSet<string>(commits.Select(c => c.Sha), StringComparer.Ordinal);

        // lane[i] == a sha means the line heading to that sha runs through that lane.
        var lanes = new List<string?>();
        // colors is kept parallel to lanes; Set pads it, and trimming removes from both together.
        var colors = new List<int>();
        var nextColor = 0;
        var rows = new List<GraphRow>(commits.Count);

        foreach (var commit in commits)
        {
            var lines = new List<GraphLine>();

            var nodeLane = lanes.IndexOf(commit.Sha);
            // True when a child already reserved a lane for this commit, so its incoming line must
            // be drawn even into the node's own lane.
            var hadBranch = nodeLane >= 0;
            if (nodeLane < 0)
            {
                nodeLane = FreeLane(lanes);
                var color = nextColor++ % MaxColors;
                Set(lanes, colors, nodeLane, commit.Sha, color);
            }

            var nodeColor = colors[nodeLane];

            // Lines that were heading here come in. When this commit was reserved ahead
            // of time that includes the line that reserved its lane.
            for (var i = 0; i < lanes.Count; i++)
            {
                if (lanes[i] is { } sha && sha == commit.Sha && (i != nodeLane || hadBranch))
                    lines.Add(new GraphLine(i, nodeLane, colors[i], GraphLineKind.Incoming));
            }

            // Another lane can already be heading for the same commit.
            for (var i = 0; i < lanes.Count; i++)
            {
                // Merged lines end here; clearing them after drawing the incoming lines frees
                // those lanes for reuse.
                if (i != nodeLane && lanes[i] == commit.Sha)
                    lanes[i] = null;
            }

            for (var i = 0; i < lanes.Count; i++)
            {
                if (i != nodeLane && lanes[i] is not null)
                    lines.Add(new GraphLine(i, i, colors[i], GraphLineKind.PassThrough));
            }

            // Cleared before parents are placed so the first parent can continue straight down in
            // the same lane.
            lanes[nodeLane] = null;

            for (var i = 0; i < commit.Parents.Count; i++)
            {
                var parent = commit.Parents[i];

                if (!loaded.Contains(parent))
                {
                    lines.Add(new GraphLine(nodeLane, nodeLane, nodeColor, GraphLineKind.Stub));
                    continue;
                }

                // A parent already awaited in another lane is joined there rather than given a
                // second lane.
                var existing = lanes.IndexOf(parent);
                if (existing >= 0)
                {
                    lines.Add(new GraphLine(nodeLane, existing, colors[existing], GraphLineKind.Outgoing));
                    continue;
                }

                if (i == 0)
                {
                    lanes[nodeLane] = parent;
                    colors[nodeLane] = nodeColor;
                    lines.Add(new GraphLine(nodeLane, nodeLane, nodeColor, GraphLineKind.Outgoing));
                    continue;
                }

                // Extra parents prefer lanes right of the node, falling back to freed lanes on the
                // left.
                var lane = FreeLane(lanes, nodeLane + 1);
                var color = nextColor++ % MaxColors;
                Set(lanes, colors, lane, parent, color);
                lines.Add(new GraphLine(nodeLane, lane, color, GraphLineKind.Outgoing));
            }

            // Trailing empty lanes are dropped so the next row's width does not grow from lanes no
            // longer in use.
            while (lanes.Count > 0 && lanes[^1] is null)
            {
                lanes.RemoveAt(lanes.Count - 1);
                colors.RemoveAt(colors.Count - 1);
            }

            var width = nodeLane + 1;
            // Width covers the node and every line end, e.g. a line into lane 3 makes width 4.
            foreach (var line in lines)
                width = Math.Max(width, Math.Max(line.FromLane, line.ToLane) + 1);

            rows.Add(new GraphRow
            {
                NodeLane = nodeLane,
                NodeColor = nodeColor,
                IsMerge = commit.Parents.Count > 1,
                IsWorkingTree = commit.IsWorkingTree,
                Width = width,
                Lines = [.. lines]
            });
        }

        return rows;
    }

    private static int FreeLane(List<string?> lanes, int prefer = 0)
    {
        for (var i = Math.Max(0, prefer); i < lanes.Count; i++)
            if (lanes[i] is null) return i;

        // Lanes left of prefer are searched only after those to its right find none free.
        for (var i = 0; i < Math.Min(prefer, lanes.Count); i++)
            if (lanes[i] is null) return i;

        lanes.Add(null);
        return lanes.Count - 1;
    }

    private static void Set(List<string?> lanes, List<int> colors, int index, string sha, int color)
    {
        while (colors.Count < lanes.Count) colors.Add(0);
        lanes[index] = sha;
        colors[index] = color;
    }
}
