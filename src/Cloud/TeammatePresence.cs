/*
 * Immutable snapshot of one teammate's working state: branch, changed files and update time, with
 * the email optional.
 */
using System.Collections.Generic;

namespace MimeVik.Core.Cloud;

public sealed record TeammatePresence(
    string        DisplayName,
    string?       Email,
    string        Branch,
    int           ChangedFiles,
    DateTimeOffset UpdatedUtc,
    IReadOnlyList<string> ChangedPaths);
