/*
 * Holds where a sign-in is aimed, and an exception that carries a hosting API's HTTP status and
 * flags 401 and 403.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace MimeVik.Core.Hosting;

public sealed record SignInTarget(
    ProviderKind Provider,
    string Host,
    string? Organization,
    string UserHint);

public sealed class HostingApiException(int statusCode, string message) : Exception(message)
{
    public int StatusCode { get; } = statusCode;

    public bool IsUnauthorized => StatusCode is 401;

    public bool IsForbidden => StatusCode is 403;
}
