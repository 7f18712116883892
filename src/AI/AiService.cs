/*
 * Sends one system-plus-user prompt to Anthropic or OpenAI over plain HTTPS and returns the reply
 * text, for commit messages and commit explanations. Provider, model and endpoint are read from
 * current settings on each call. The key lives in the git credential store under a per-provider
 * host with a shared account label. The public prompt methods cap the diff with Truncate, then
 * CompleteAsync fetches the key, builds the provider-specific request, sends it and extracts the
 * text.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MimeVik.Core.Hosting;
using MimeVik.Core.Settings;

namespace MimeVik.Core.AI;

/// <summary>
/// The optional AI layer. Direct HTTPS calls against the user's own API key (Anthropic or
/// OpenAI) — no SDK dependencies. Key storage reuses the app's credential store.
/// </summary>
public sealed class AiService
{
    /// <summary>
    /// Static, so all instances share one client; a request running past 90 seconds is cancelled.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromSeconds(90),
    };

    private readonly SettingsStore _settings;

    public AiService(SettingsStore settings) => _settings = settings;

    private AiProvider Provider => _settings.Current.AiProvider;
    private const string KeyUser = "neurogit-api-key"; // neutral account label in the vault

    /// <summary>
    /// Any provider other than OpenAI, None included, maps to the Anthropic host.
    /// </summary>
    private static string KeyHost(AiProvider p) =>
        p == AiProvider.OpenAI ? "api.openai.com" : "api.anthropic.com";

    public bool IsEnabled => Provider != AiProvider.None;

    /// <summary>
    /// False for None without querying the store; otherwise a null credential means no key is
    /// saved.
    /// </summary>
    public async Task<bool> HasKeyAsync(CancellationToken ct = default) =>
        IsEnabled && await GitCredentials.FillAsync(KeyHost(Provider), false, KeyUser, ct: ct).ConfigureAwait(false) is not null;

    /// <summary>
    /// Takes the provider explicitly, so a key can be stored for a provider that is not currently
    /// selected; surrounding whitespace is trimmed first.
    /// </summary>
    public Task SaveKeyAsync(AiProvider provider, string key, CancellationToken ct = default) =>
        GitCredentials.ApproveAsync(KeyHost(provider), KeyUser, key.Trim(), ct: ct);

    public Task ForgetKeyAsync(AiProvider provider, CancellationToken ct = default) =>
        GitCredentials.RejectAsync(KeyHost(provider), KeyUser, ct: ct);

    /// <summary>A commit message for the staged diff. Plain text, maybe two paragraphs.</summary>
    public Task<string> GenerateCommitMessageAsync(string stagedDiff, CancellationToken ct = default) =>
        CompleteAsync(
            "You write git commit messages. Use the Conventional Commits style (type(scope): summary). " +
            "Summary line under 72 characters, imperative mood. Then a blank line and 1-4 short lines " +
            "explaining why, only if the diff warrants it. Output only the commit message, no code fences.",
            "Write a commit message for this staged diff:\n\n" + Truncate(stagedDiff, 24_000),
            ct);

    /// <summary>A plain-language explanation of a commit for the history viewer.</summary>
    public Task<string> ExplainCommitAsync(string message, string diff, CancellationToken ct = default) =>
        CompleteAsync(
            "You explain git commits to a developer. Be concise: a two-sentence summary, then a short " +
            "bullet list of the notable changes and any risks. Plain text, no code fences.",
            "Commit message:\n" + message + "\n\nDiff:\n" + Truncate(diff, 24_000),
            ct);

    /// <summary>
    /// Throws InvalidOperationException when no provider is chosen, no key is stored, or the status
    /// is not success; the message uses error.message from the JSON body if present, else the raw
    /// body.
    /// </summary>
    private async Task<string> CompleteAsync(string system, string user, CancellationToken ct)
    {
        if (!IsEnabled)
            throw new InvalidOperationException("Choose an AI provider in Settings → AI first.");
        GitCredential? cred = await GitCredentials.FillAsync(KeyHost(Provider), false, KeyUser, ct: ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Add your API key in Settings → AI.");

        using HttpRequestMessage req = Provider == AiProvider.OpenAI
            ? OpenAiRequest(cred.Secret, system, user)
            : AnthropicRequest(cred.Secret, system, user);

        using HttpResponseMessage resp = await Http.SendAsync(req, ct).ConfigureAwait(false);
        string content = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        JsonNode? root = null;
        try { root = JsonNode.Parse(content); } catch { /* surfaced below as an error */ }

        if (!resp.IsSuccessStatusCode)
            throw new InvalidOperationException(
                $"The AI provider answered {(int)resp.StatusCode}: {root?["error"]?["message"]?.ToString() ?? content}");

        // OpenAI: content of the first choice only. Anthropic: text of every block typed text is
        // joined, other blocks are skipped, and a missing content list yields an empty string.
        string? text = Provider == AiProvider.OpenAI
            ? root?["choices"]?[0]?["message"]?["content"]?.ToString()
            : string.Concat((root?["content"] as JsonArray ?? new JsonArray())
                .Where(b => b?["type"]?.ToString() == "text")
                .Select(b => b?["text"]?.ToString()));
        // A successful response that failed to parse or lacks these fields returns an empty string
        // rather than throwing.
        return (text ?? "").Trim();
    }

    private HttpRequestMessage AnthropicRequest(string key, string system, string user)
    {
        // The system prompt is a top-level field beside messages, with output capped at 1024
        // tokens.
        var body = new
        {
            model = _settings.Current.AnthropicModel,
            max_tokens = 1024,
            system,
            messages = new[] { new { role = "user", content = user } },
        };
        return new HttpRequestMessage(HttpMethod.Post, _settings.Current.AnthropicEndpoint)
        {
            Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"),
            Headers = { { "x-api-key", key }, { "anthropic-version", "2023-06-01" } },
        };
    }

    /// <summary>
    /// The system prompt goes in as the first message, no token cap is set, and the key travels as
    /// a Bearer Authorization header.
    /// </summary>
    private HttpRequestMessage OpenAiRequest(string key, string system, string user)
    {
        var body = new
        {
            model = _settings.Current.OpenAiModel,
            messages = new[] { new { role = "system", content = system }, new { role = "user", content = user } },
        };
        return new HttpRequestMessage(HttpMethod.Post, _settings.Current.OpenAiEndpoint)
        {
            Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"),
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", key) },
        };
    }

    private static string Truncate(string s, int max)
    {
        // Example: max 24000, a 30000-character diff, last newline at or before index 24000 at
        // 23990: the first 23990 characters are kept plus the marker; with no such newline, or one
        // only at index 0, the cut is at exactly max.
        if (s.Length <= max) return s;
        int cut = s.LastIndexOf('\n', max); // break on a line boundary, never mid-line
        return s[..(cut > 0 ? cut : max)] + "\n… (diff truncated)";
    }
}
