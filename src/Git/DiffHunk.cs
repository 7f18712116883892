using System.Collections.Generic;

namespace MimeVik.Core.Git;

/// <summary>
/// One `@@ -a,b +c,d @@` hunk — the parsed header's numbers plus its lines.
/// </summary>
public sealed class DiffHunk
{
    /// <summary>The raw header text after the second `@@` (e.g. `fn foo()`), possibly empty.</summary>
    public required string Header { get; init; }
    /// <summary>
    /// Header numbers are kept as parsed; nothing here checks that Lines matches OldCount or
    /// NewCount.
    /// </summary>
    public int OldStart { get; init; }
    public int OldCount { get; init; }
    public int NewStart { get; init; }
    public int NewCount { get; init; }
    /// <summary>
    /// The list is mutable and starts empty; lines are appended after the hunk is constructed.
    /// </summary>
    public List<DiffLine> Lines { get; } = new();
}
