/*
 * Turns the line-oriented output of git blame --porcelain into one BlameLine per blamed source
 * line. Parse walks the output once as a small state machine. A header line opens a block and sets
 * the current sha, key-value lines fill that sha's metadata, and a tab-prefixed line emits the
 * record and closes the block. Metadata is kept in a dictionary keyed by sha, so a later block for
 * the same commit reads the values that an earlier block stored.
 */
namespace MimeVik.Core.Git;

public sealed class BlameLine
{
    public required string Sha { get; init; }

    public required int LineNumber { get; init; }

    public required string Text { get; init; }

    public required string Author { get; init; }

    public required string AuthorEmail { get; init; }

    public required DateTimeOffset AuthorTime { get; init; }

    public required string Summary { get; init; }

    /// <summary>
    /// True when every character of the sha is '0'.
    /// </summary>
    public bool IsUncommitted => Sha.All(c => c == '0');
}

/// <summary>
/// Parses <c>git blame --porcelain</c>. Metadata is only written once per commit, so the
/// first block for a sha carries it — later blocks for the same sha reuse it.
/// </summary>
public static class BlameParser
{
    private sealed class CommitMeta
    {
        public string Author = "";
        public string Email = "";
        public DateTimeOffset Time;
        public string Summary = "";
    }

    public static List<BlameLine> Parse(string output)
    {
        var lines = new List<BlameLine>();
        var meta = new Dictionary<string, CommitMeta>(StringComparer.Ordinal);

        string? currentSha = null;
        var lineNumber = 0;
        CommitMeta? current = null;

        foreach (var raw in output.Split('\n'))
        {
            var line = raw.TrimEnd('\r');
            // Blank lines between blocks are skipped. Inside a block, a blank line falls through
            // to the key switch and matches no case.
            if (line.Length == 0 && currentSha is null) continue;

            if (line.StartsWith('\t'))
            {
                if (currentSha is not null && current is not null)
                    lines.Add(new BlameLine
                    {
                        Sha = currentSha,
                        LineNumber = lineNumber,
                        Text = line[1..],
                        Author = current.Author,
                        AuthorEmail = current.Email,
                        AuthorTime = current.Time,
                        Summary = current.Summary
                    });
                // Clearing the sha makes the next line be read as a header, whatever it holds.
                currentSha = null;
                continue;
            }

            if (currentSha is null)
            {
                // header: <sha> <orig> <final> [groupcount]
                var parts = line.Split(' ');
                if (parts.Length >= 3 && parts[0].Length == 40)
                {
                    currentSha = parts[0];
                    // The third field is the line's number in the final file; if it fails to
                    // parse, lineNumber becomes 0.
                    int.TryParse(parts[2], out lineNumber);
                    if (!meta.TryGetValue(currentSha, out current))
                        meta[currentSha] = current = new CommitMeta();
                }
                continue;
            }

            var space = line.IndexOf(' ');
            var key = space < 0 ? line : line[..space];
            var value = space < 0 ? "" : line[(space + 1)..];

            switch (key)
            {
                // current is non-null here because the header branch assigns it together with
                // currentSha. Keys not listed, such as the committer fields, are ignored.
                case "author": current!.Author = value; break;
                case "author-mail": current!.Email = value.Trim('<', '>'); break;
                case "author-time": current!.Time = GitParsers.FromUnix(value); break;
                case "summary": current!.Summary = value; break;
            }
        }

        return lines;
    }
}
