using System.Globalization;

namespace MimeVik.Core.Git;

/// <summary>
/// Small conversions shared by the parsers of git's output.
/// </summary>
public static class GitParsers
{
    /// <summary>
    /// A count of seconds since the Unix epoch, as git prints it, as a UTC time. Text that is not a
    /// number gives the epoch itself.
    /// </summary>
    public static DateTimeOffset FromUnix(string seconds) =>
        long.TryParse(seconds, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var s)
            ? DateTimeOffset.FromUnixTimeSeconds(s)
            : DateTimeOffset.UnixEpoch;
}
