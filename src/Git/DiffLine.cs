namespace MimeVik.Core.Git;

/// <summary>
/// One parsed diff body line with its classification and old/new line
/// numbers — what the diff view renders.
/// </summary>
public sealed class DiffLine
{
    /// <summary>
    /// Kind decides which of the two line numbers apply and what FileDiff counts as an addition or
    /// a deletion.
    /// </summary>
    public required DiffLineKind Kind { get; init; }
    /// <summary>The line's content WITHOUT its leading `+`/`-`/space prefix.</summary>
    public required string Text { get; init; }
    /// <summary>
    /// Null when the line has no old-side position, such as an added line.
    /// </summary>
    public int? OldLineNumber { get; init; }
    /// <summary>
    /// Null when the line has no new-side position, such as a removed line.
    /// </summary>
    public int? NewLineNumber { get; init; }
}
