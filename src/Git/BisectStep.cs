using System.Text.RegularExpressions;

namespace MimeVik.Core.Git;

/// <summary>
/// The meaning of one `git bisect` step's output.
///
/// Parsing is regex-driven: (1) a *"… is the first bad commit"* capture
/// marks the walk FOUND with the located commit's sha; (2) a
/// *"Bisecting: N revisions left to test after this (roughly K steps)"* marks a
/// LEFT step with both counters; (3) anything else keeps git's own message,
/// prefixed with `git: ` when the step failed.
/// </summary>
public sealed record BisectStep(
    /// <summary>True when the output reports the first bad commit.</summary>
    bool Found,
    /// <summary>The located commit's sha — populated ONLY when <see cref="Found"/>.</summary>
    string? FirstBadSha,
    /// <summary>"N revisions left" — populated for a LEFT step (0 when found).</summary>
    int? RevisionsLeft,
    /// <summary>The "roughly K steps" estimate — populated for a LEFT step (0 when found).</summary>
    int? StepsLeft,
    /// <summary>
    /// The trimmed output; for an unrecognized outcome it is prefixed `git: `
    /// in the failure case and shown verbatim in the success case.
    /// </summary>
    string? Message
)
{
    /// <summary>
    /// Bisecting: N revisions left. The figure in parentheses is `git bisect`'s
    /// own estimate of the remaining steps.
    /// </summary>
    private static readonly Regex Left = new(
        @"Bisecting: (\d+) revisions? left to test after this \(roughly (\d+) steps?\)");

    /// <summary>
    /// "&lt;hash&gt; is the first bad commit". Multiline-anchored so only the
    /// phrase at the START of a line counts as a found-commit outcome, not a
    /// message line that merely contains it.
    /// </summary>
    private static readonly Regex First = new(
        @"^([0-9a-f]{7,40}) is the first bad commit", RegexOptions.Multiline);

    /// <summary>
    /// Parses one bisect step's output (stdout and stderr concatenated, since
    /// git writes its step feedback to stderr).
    /// </summary>
    public static BisectStep Parse(string output, bool success)
    {
        // The found check runs first because the final step's output can also contain a
        // "Bisecting:" line, and FOUND must win.
        Match foundMatch = First.Match(output);
        if (foundMatch.Success)
        {
            // Both counters are set to 0 rather than null so a caller can tell FOUND apart from an
            // unrecognized outcome.
            return new BisectStep(true, foundMatch.Groups[1].Value, RevisionsLeft: 0, StepsLeft: 0,
                Message: output.Trim());
        }

        // This regex is not anchored, so a matching phrase anywhere in the output counts as a LEFT
        // step.
        Match leftMatch = Left.Match(output);
        if (leftMatch.Success)
        {
            // The \d+ groups guarantee digits, but a number too large for an int still makes
            // int.Parse throw an OverflowException.
            return new BisectStep(false, null,
                RevisionsLeft: int.Parse(leftMatch.Groups[1].Value),
                StepsLeft: int.Parse(leftMatch.Groups[2].Value),
                Message: output.Trim());
        }

        // All counters are null here; only this branch looks at the success flag.
        return new BisectStep(false, null, null, null, success ? output.Trim() : "git: " + output.Trim());
    }
}
