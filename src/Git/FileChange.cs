namespace MimeVik.Core.Git;

/// <summary>
/// One changed file of a commit or of the working tree.
/// </summary>
public sealed class FileChange
{
    /// <summary>The path after the change; for a rename or copy, the NEW path.</summary>
    public required string Path { get; init; }
    /// <summary>The source path of a rename or copy, or <c>null</c>.</summary>
    public string? OldPath { get; init; }
    public required ChangeKind Kind { get; init; }
}
