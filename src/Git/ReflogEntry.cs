using System;

namespace MimeVik.Core.Git;

/// <summary>
/// One reflog entry: the commit, its selector, the action and message, and
/// its date.
/// </summary>
public sealed record ReflogEntry(
    string Sha,
    string Selector,
    string Action,
    string Message,
    /// <summary>The entry's date.</summary>
    DateTimeOffset When
);
