namespace MimeVik.Core.Git;

/// <summary>
/// The result of an operation that can stop partway, most often a merge, rebase or cherry-pick that
/// stopped to let the caller resolve conflicts and <c>--continue</c>.
/// </summary>
/// <param name="HasConflicts">True when the operation paused on conflicts rather than finishing.</param>
/// <param name="Output">Git's combined output, for the App Log and for the conflict dialog.</param>
public sealed record OperationOutcome(bool HasConflicts, string Output)
{
    /// <summary>
    /// No conflicts; the output defaults to an empty string for callers with nothing to log.
    /// </summary>
    public static OperationOutcome Ok(string output = "") => new(false, output);

    public static OperationOutcome Conflicts(string output) => new(true, output);
}

/// <summary>One row of the interactive rebase editor: a commit and what to do with it.</summary>
public sealed class RebaseStep
{
    public required string Sha { get; init; }
    public required string Subject { get; init; }
    /// <summary>
    /// Settable, unlike the commit fields, so the editor can change the action on each row.
    /// </summary>
    public RebaseAction Action { get; set; }

    /// <summary>Replacement message, only used for <see cref="RebaseAction.Reword"/>.</summary>
    public string? NewMessage { get; set; }
}
