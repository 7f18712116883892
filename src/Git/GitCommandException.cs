using System.Text.RegularExpressions;

namespace MimeVik.Core.Git;

/// <summary>
/// Thrown when a git command exits unsuccessfully. Carries the argument list and the combined output so
/// the UI can show a useful error plus the exact command for the App Log.
/// </summary>
public class GitCommandException : Exception
{
    /// <summary>
    /// The argument list as given to git, kept apart from the message so it can be logged exactly.
    /// </summary>
    public IReadOnlyList<string> Arguments { get; }
    public int ExitCode { get; }
    public string GitOutput { get; }

    /// <summary>
    /// The message is built from a filtered copy of the output, while GitOutput keeps the full text
    /// for the checks below.
    /// </summary>
    public GitCommandException(IReadOnlyList<string> arguments, int exitCode, string output)
        : base(BuildMessage(arguments, exitCode, output))
    {
        Arguments = arguments;
        ExitCode = exitCode;
        GitOutput = output;
    }

    private static string BuildMessage(IReadOnlyList<string> args, int code, string output)
    {
        // Drop blank lines, GitHub's follow-up "hint:" lines, and the redundant per-operation summaries
        // (e.g. "Enumerating objects: done.") that only repeat what the first line already says.
        var trimmed = (output ?? "").Split('\n', '\r')
            .Select(l => l.Trim())
            .Where(l => l.Length > 0)
            .Where(l => !l.StartsWith("hint:", StringComparison.OrdinalIgnoreCase))
            .Where(l => !ProgressLine.IsMatch(l))
            .ToList();
        // Reached when the output is null, empty, or made only of blank, hint and progress lines,
        // so the message is never empty.
        if (trimmed.Count == 0) return $"git exited with code {code}.";
        // Keep at most the last ten lines.
        return string.Join("\n", trimmed.Skip(Math.Max(0, trimmed.Count - 10)));
    }

    /// <summary>
    /// A short, plain-English explanation for the common failures, or null when there isn't one we can add.
    /// </summary>
    public string? FriendlyHint
    {
        get
        {
            // GitOutput holds the output exactly as passed to the constructor, so a null output
            // would make every check below throw.
            var o = GitOutput;
            bool Has(string s) => o.Contains(s, StringComparison.OrdinalIgnoreCase);

            // A single object over the github.com limit rejects the whole push. There's no way around it
            // short of Git LFS: the file has to leave the commits before they can be pushed.
            if (Has("GH001") || Has("exceeds GitHub's file size limit") || Has("Large files detected"))
                return "A file in these commits is bigger than GitHub allows (100 MB). Remove it from the commits, or track it with Git LFS (Tools → Git LFS) before committing it.";

            // Checks run top to bottom and the first match wins, so a message that also names a
            // file-size error gets the size hint, not this one.
            if (Has("RPC failed") || Has("HTTP 400") || Has("HTTP 413") || Has("unexpected disconnect") ||
                Has("the remote end hung up"))
                return "The connection dropped while sending a lot of data. Try again; if it keeps failing, the push may contain very large files. Pushing a few commits at a time also helps.";

            if (Has("Repository not found"))
                return "The server says the repository doesn't exist, which usually means the signed-in account has no access to it. Switch to the account that owns it (top-right menu) and try again.";

            if (Has("src refspec") && Has("does not match any"))
                return "There is nothing to push yet: make a first commit on this branch.";

            // Matching "timed out" here also catches timeouts from any git command, not only
            // network ones.
            if (Has("Could not resolve host") || Has("Failed to connect") || Has("timed out"))
                return "Couldn't reach the server. Check your internet connection or proxy.";

            if (Has("protected branch") || Has("GH006"))
                return "This branch is protected on the server. Push to a new branch and open a pull request instead.";

            return null;
        }
    }

    /// <summary>True when the failure looks like a credential problem rather than something else.</summary>
    public bool IsAuthenticationFailure
    {
        get
        {
            // A plain substring test on any line, so a matching phrase inside a hint or echoed
            // remote text also counts as a credential failure.
            var o = GitOutput;
            return o.Contains("Authentication failed", StringComparison.OrdinalIgnoreCase)
                || o.Contains("could not read Username", StringComparison.OrdinalIgnoreCase)
                || o.Contains("terminal prompts disabled", StringComparison.OrdinalIgnoreCase)
                || o.Contains("error: 403", StringComparison.OrdinalIgnoreCase)
                || o.Contains("Permission denied", StringComparison.OrdinalIgnoreCase)
                || o.Contains("invalid credentials", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>True when a merge/rebase stopped on content conflicts that need resolving.</summary>
    public bool IsConflict => GitOutput.Contains("CONFLICT", StringComparison.Ordinal)
        || GitOutput.Contains("fix conflicts", StringComparison.OrdinalIgnoreCase)
        || GitOutput.Contains("Resolve all conflicts", StringComparison.OrdinalIgnoreCase);

    /// <summary>True when a push was rejected because the remote moved and the local branch needs syncing first.</summary>
    public bool IsNonFastForward => GitOutput.Contains("non-fast-forward", StringComparison.OrdinalIgnoreCase)
        || GitOutput.Contains("fetch first", StringComparison.OrdinalIgnoreCase)
        || GitOutput.Contains("[rejected]", StringComparison.OrdinalIgnoreCase);

    // Lines git emits for progress meters and per-operation summaries. They echo each operation's name,
    // overwrite themselves with carriage returns (so they never belong in a one-line entry), and are
    // pure repetition of the "done." line that sits right below them.
    private static readonly Regex ProgressLine = new Regex(
        @"^(remote:\s*)?[A-Za-z][A-Za-z ]+:\s+\d{1,3}% \(\d+/\d+\)" +
        @"|, done\.$" +
        @"|^(remote:\s*)?(Enumerating|Counting|Compressing|Writing|Delta compression|Total|Resolving|Receiving|Unpacking)\b",
        RegexOptions.Compiled);
}
