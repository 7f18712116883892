/*
 * Splits text containing merge conflict markers into alternating plain-text segments and conflict
 * hunks, and records the line-ending style and whether the text ended with a newline. Render
 * rebuilds the text from those segments. It replaces each hunk whose index has a resolution with
 * the lines LinesFor picks, and writes markers back for the rest. Suggest proposes a merge for one
 * hunk by comparing lines after trimming whitespace.
 */
using System.Text;

namespace MimeVik.Core.Git;

/// <summary>
/// Base is not used by either check: a missing Ours or Theirs marks a delete conflict, and a NUL
/// character on either side marks binary content.
/// </summary>
public sealed record ConflictSides(string? Base, string? Ours, string? Theirs)
{
    public bool IsDeleteConflict => Ours is null || Theirs is null;
    public bool IsBinary => Ours?.Contains('\0') == true || Theirs?.Contains('\0') == true;
}

public abstract record ConflictSegment;

public sealed record CommonSegment(IReadOnlyList<string> Lines) : ConflictSegment;

/// <summary>
/// Index counts hunks from zero in the order Parse finds them, and Render uses it as the key into
/// the resolutions map; Base is null unless a base marker appeared.
/// </summary>
public sealed record ConflictHunk(
    int Index,
    IReadOnlyList<string> Ours,
    IReadOnlyList<string>? Base,
    IReadOnlyList<string> Theirs) : ConflictSegment;

public sealed record ConflictResolution(
    ConflictChoice Choice,
    IReadOnlyList<string>? CustomLines = null);

public sealed record ConflictSuggestion(
    IReadOnlyList<string> Lines,
    string Reason,
    bool Confident);

public sealed class ConflictDocument
{
    public List<ConflictSegment> Segments { get; } = [];

    public string NewLine { get; init; } = "\n";

    public bool EndsWithNewLine { get; init; } = true;

    public IEnumerable<ConflictHunk> Hunks => Segments.OfType<ConflictHunk>();

    public int ConflictCount => Segments.Count(s => s is ConflictHunk);

    /// <summary>
    /// If "\r\n" appears anywhere, the whole text is treated as CRLF. The trailing empty element
    /// from Split is dropped, so "a\nb\n" gives ["a","b"], while "" gives one empty common line.
    /// </summary>
    public static ConflictDocument Parse(string text)
    {
        var newLine = text.Contains("\r\n") ? "\r\n" : "\n";
        var endsWithNewLine = text.EndsWith('\n');
        var normalized = text.Replace("\r\n", "\n");
        var lines = normalized.Split('\n').ToList();
        if (endsWithNewLine && lines.Count > 0)
        {
            lines.RemoveAt(lines.Count - 1);
        }

        var document = new ConflictDocument { NewLine = newLine, EndsWithNewLine = endsWithNewLine };
        var common = new List<string>();

        // Accumulating state for the hunk currently being read, if any.
        var state = 0; // 0 common, 1 ours, 2 base, 3 theirs
        List<string>? oursLines = null;
        List<string>? baseLines = null;
        List<string>? theirsLines = null;
        string? openMarker = null, baseMarker = null;
        var hunkIndex = 0;

        foreach (var line in lines)
        {
            // Each marker is only recognised in the state it belongs to, so a "<<<<<<<" line
            // inside a hunk is stored as content of the current side.
            if (state == 0 && IsMarker(line, '<'))
            {
                if (common.Count > 0)
                {
                    document.Segments.Add(new CommonSegment(common));
                    common = [];
                }

                openMarker = line;
                oursLines = [];
                baseLines = null;
                theirsLines = [];
                state = 1;
                continue;
            }

            // A base section is only accepted between the ours lines and the separator; a second
            // "|||||||" line while reading base is kept as base content.
            if (state == 1 && IsMarker(line, '|'))
            {
                // diff3/zdiff3 base marker.
                baseMarker = line;
                baseLines = [];
                state = 2;
                continue;
            }

            if ((state == 1 || state == 2) && line == "=======")
            {
                state = 3;
                continue;
            }

            if (state == 3 && IsMarker(line, '>'))
            {
                // The text of the closing marker and of the opening marker is not stored, so
                // Render writes its own labels in their place.
                document.Segments.Add(new ConflictHunk(hunkIndex++, oursLines!, baseLines, theirsLines!));
                state = 0;
                continue;
            }

            switch (state)
            {
                case 0: common.Add(line); break;
                case 1: oursLines!.Add(line); break;
                case 2: baseLines!.Add(line); break;
                case 3: theirsLines!.Add(line); break;
            }
        }

        // An unterminated conflict is kept as plain text rather than as a hunk.
        if (state != 0)
        {
            // The markers read so far are put back as they were, so the text renders back unchanged.
            common.Add(openMarker!);
            common.AddRange(oursLines ?? []);
            if (baseLines is not null)
            {
                common.Add(baseMarker!);
                common.AddRange(baseLines);
            }

            // The separator line is only restored if it was read, because it is never stored in
            // any of the side lists.
            if (state == 3) common.Add("=======");
            common.AddRange(theirsLines ?? []);
        }

        if (common.Count > 0)
        {
            document.Segments.Add(new CommonSegment(common));
        }

        return document;
    }

    /// <summary>
    /// Requires exactly seven marker characters followed by end of line or a space:
    /// "&lt;&lt;&lt;&lt;&lt;&lt;&lt; HEAD" matches, while "&lt;&lt;&lt;&lt;&lt;&lt;&lt;&lt;" and
    /// "&lt;&lt;&lt;&lt;&lt;&lt;&lt;x" do not.
    /// </summary>
    private static bool IsMarker(string line, char c)
    {
        return line.Length >= 7
            && line[0] == c && line[1] == c && line[2] == c && line[3] == c
            && line[4] == c && line[5] == c && line[6] == c
            && (line.Length == 7 || line[7] == ' ');
    }

    /// <summary>
    /// A null result means the hunk is unresolved. A Custom choice without lines gives an empty
    /// list, which removes the hunk from the output. Suggested runs Suggest again on every call.
    /// </summary>
    public static IReadOnlyList<string>? LinesFor(ConflictHunk hunk, ConflictResolution? resolution) => resolution?.Choice switch
    {
        ConflictChoice.Ours => hunk.Ours,
        ConflictChoice.Theirs => hunk.Theirs,
        ConflictChoice.OursThenTheirs => hunk.Ours.Concat(hunk.Theirs).ToList(),
        ConflictChoice.TheirsThenOurs => hunk.Theirs.Concat(hunk.Ours).ToList(),
        ConflictChoice.Suggested => Suggest(hunk).Lines,
        ConflictChoice.Custom => resolution.CustomLines ?? [],
        _ => null,
    };

    /// <summary>
    /// A hunk with no entry in resolutions, or whose choice maps to null, is written back with
    /// markers. The base marker is always labelled "base", so the original marker text is not
    /// reproduced.
    /// </summary>
    public string Render(
        IReadOnlyDictionary<int, ConflictResolution> resolutions,
        string oursLabel = "ours",
        string theirsLabel = "theirs")
    {
        var output = new List<string>();
        foreach (var segment in Segments)
        {
            switch (segment)
            {
                case CommonSegment common:
                    output.AddRange(common.Lines);
                    break;

                case ConflictHunk hunk:
                    {
                        // When the index is absent, resolution stays null, which LinesFor treats
                        // as unresolved.
                        resolutions.TryGetValue(hunk.Index, out var resolution);
                        var replacement = LinesFor(hunk, resolution);
                        if (replacement is not null)
                        {
                            output.AddRange(replacement);
                        }
                        else
                        {
                            output.Add("<<<<<<< " + oursLabel);
                            output.AddRange(hunk.Ours);
                            if (hunk.Base is not null)
                            {
                                output.Add("||||||| base");
                                output.AddRange(hunk.Base);
                            }

                            output.Add("=======");
                            output.AddRange(hunk.Theirs);
                            output.Add(">>>>>>> " + theirsLabel);
                        }

                        break;
                    }
            }
        }

        var builder = new StringBuilder();
        for (var i = 0; i < output.Count; i++)
        {
            builder.Append(output[i]);
            // NewLine joins the lines, and a final one is added only if the parsed text had one:
            // ["a","b"] with EndsWithNewLine false gives "a\nb".
            if (i < output.Count - 1 || EndsWithNewLine)
            {
                builder.Append(NewLine);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// The checks run in order: identical sides first, then one side unchanged from base, and only
    /// then a merge of both sides.
    /// </summary>
    public static ConflictSuggestion Suggest(ConflictHunk h)
    {
        static bool Same(IReadOnlyList<string> left, IReadOnlyList<string> right)
            => left.Count == right.Count && left.Select(Key).SequenceEqual(right.Select(Key));

        // If both sides match after trimming, the ours lines are returned with their own
        // whitespace.
        if (Same(h.Ours, h.Theirs))
        {
            return new ConflictSuggestion(
                h.Ours,
                "Both sides made the same change (apart from whitespace), so it's kept once.",
                true);
        }

        if (h.Base is not null)
        {
            // If ours still matches base, only theirs changed, so theirs wins; the next check is
            // the mirror case.
            if (Same(h.Ours, h.Base))
            {
                return new ConflictSuggestion(
                    h.Theirs,
                    "Only the incoming side changed these lines, so its version is used.",
                    true);
            }

            if (Same(h.Theirs, h.Base))
            {
                return new ConflictSuggestion(
                    h.Ours,
                    "Only your side changed these lines, so your version is used.",
                    true);
            }
        }

        // Both sides edited: keep both, without repeating lines that are identical.
        var seen = new HashSet<string>(h.Ours.Select(Key));
        // All ours lines are kept, duplicates included. A theirs line is appended only when its
        // trimmed key is new, which also drops repeats within theirs: ours [a,b] and theirs
        // [b,c,c] give [a,b,c] with added 1.
        var merged = h.Ours.ToList();
        var added = 0;
        foreach (var line in h.Theirs)
        {
            if (seen.Add(Key(line)))
            {
                merged.Add(line);
                added++;
            }
        }

        // True when there is no base; otherwise every trimmed base line must appear on both sides.
        var contained = h.Base is null
            || h.Base.All(b => h.Ours.Any(o => Key(o) == Key(b)) && h.Theirs.Any(t => Key(t) == Key(b)));

        // When added equals the theirs count, no theirs line was dropped as a duplicate.
        var reason = added == h.Theirs.Count
            ? "Both sides added different lines. Keeping both, yours first."
            : "Keeping both changes. Lines that appear on both sides are kept once.";
        // An empty non-null base is never confident. Without a base, sizes must total under 12: 5
        // ours plus 6 theirs lines gives 11, which passes.
        var confident = contained && ((h.Base?.Count ?? 0) > 0 || (h.Base is null && h.Ours.Count + h.Theirs.Count < 12));

        return new ConflictSuggestion(merged, reason, confident);
    }

    /// <summary>
    /// Only leading and trailing whitespace is removed, so indentation changes compare equal but
    /// changes inside a line do not.
    /// </summary>
    internal static string Key(string s) => s.Trim();
}
