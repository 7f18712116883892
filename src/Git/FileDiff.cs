using System.Collections.Generic;
using System.Linq;

namespace MimeVik.Core.Git;

/// <summary>
/// One file's parsed patch: its preamble lines, its hunks, and its path(s).
/// </summary>
public sealed class FileDiff
{
    /// <summary>
    /// The destination path. For a rename/copy this is the NEW path, with
    /// <see cref="OldPath"/> set to the source.
    /// </summary>
    public required string Path { get; init; }
    /// <summary>The source path for a rename/copy, or <c>null</c>.</summary>
    public string? OldPath { get; init; }
    /// <summary>True for a binary patch — no hunks, no +/- counts.</summary>
    public bool IsBinary { get; set; }
    /// <summary>True for a newly added file.</summary>
    public bool IsNewFile { get; set; }
    /// <summary>True for a deleted file.</summary>
    public bool IsDeletedFile { get; set; }
    /// <summary>The file's preamble lines (`diff --git`, `---`, `+++`, mode/index lines), verbatim in order.</summary>
    public List<string> HeaderLines { get; } = new();
    /// <summary>
    /// Empty for a binary patch, which is why Additions and Deletions then come out as 0.
    /// </summary>
    public List<DiffHunk> Hunks { get; } = new();

    /// <summary>Total `+` lines across all hunks (0 for binary).</summary>
    public int Additions => Hunks.Sum(h => h.Lines.Count(l => l.Kind == DiffLineKind.Added));
    /// <summary>Total `-` lines across all hunks (0 for binary).</summary>
    public int Deletions => Hunks.Sum(h => h.Lines.Count(l => l.Kind == DiffLineKind.Removed));
}
