using System;
using System.Collections.Generic;

namespace MimeVik.Core.Git;

/// <summary>
/// A commit with everything the commit-detail view shows: hashes, author and
/// committer, the full message (subject + body), and the <c>%G?</c> signature
/// status. The changed-files list (<see cref="Files"/>) starts empty and is
/// filled in separately from the metadata.
/// </summary>
public sealed class CommitDetails
{
    /// <summary>
    /// The full sha as a non-null string; the derived properties below never look at it.
    /// </summary>
    public required string Sha { get; init; }
    /// <summary>Parent shas (empty for a root commit).</summary>
    public required IReadOnlyList<string> Parents { get; init; }
    public required string AuthorName { get; init; }
    public required string AuthorEmail { get; init; }
    public required DateTimeOffset AuthorDate { get; init; }
    public required string CommitterName { get; init; }
    public required string CommitterEmail { get; init; }
    public required DateTimeOffset CommitDate { get; init; }
    /// <summary>
    /// The full commit message (subject + body).
    /// </summary>
    public required string Message { get; init; }
    /// <summary>
    /// The single-letter <c>%G?</c> status, the source of truth for
    /// <see cref="IsSigned"/>. Defaults to <c>"N"</c> (no signature).
    /// </summary>
    public string SignatureStatus { get; init; } = "N";
    /// <summary>
    /// True when <see cref="SignatureStatus"/> is one of the letters G, U, X,
    /// Y, R or E; any other letter reports <c>false</c>.
    /// </summary>
    public bool IsSigned
    {
        get
        {
            // Any other letter, including "N" or an unexpected value, reports false; the
            // comparison is exact and case-sensitive.
            return SignatureStatus == "G" || SignatureStatus == "U" || SignatureStatus == "X" ||
                SignatureStatus == "Y" || SignatureStatus == "R" || SignatureStatus == "E";
        }
    }
    /// <summary>
    /// The commit's changed files. A freshly created <see cref="CommitDetails"/>
    /// carries an empty list until the files are loaded.
    /// </summary>
    public List<FileChange> Files { get; } = new();

    /// <summary>First line of the message (the subject) — derived from
    /// <see cref="Message"/>, not a separate parsed field.</summary>
    public string Subject
    {
        // Split always yields at least one element, so an empty message gives an empty subject
        // rather than throwing.
        get
        {
            // Strip the terminal `\r` so a CRLF message's subject is clean.
            return Message.Split('\n')[0].TrimEnd('\r');
        }
    }
    /// <summary>Everything after the first line (the body), trimmed.</summary>
    public string Body
    {
        // A message with no newline has no body and returns "", even if it is long.
        get
        {
            // Only the first '\n' matters; for "fix\r\n\r\nmore" the body is "more" after Trim
            // removes the leftover "\r" and blank line.
            int index = Message.IndexOf('\n');
            return index < 0 ? "" : Message[(index + 1)..].Trim();
        }
    }
}
