using System.Text.Json.Serialization;

namespace MimeVik.Core.Settings;

/// <summary>List density.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Density>))]
public enum Density { Compact, Cozy, Roomy }

/// <summary>The AI provider.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<AiProvider>))]
public enum AiProvider { None, Anthropic, OpenAI }

/// <summary>
/// The app's settings, as settings.json holds them. A key the file lacks keeps its default here.
/// </summary>
public sealed class AppSettings
{
    /// <summary>None until the user picks a provider, which keeps the AI layer off.</summary>
    public AiProvider AiProvider { get; init; }
    public string AnthropicModel { get; init; } = "claude-sonnet-4-5";
    public string OpenAiModel { get; init; } = "gpt-4.1-mini";
    /// <summary>The Anthropic Messages URL that requests are posted to.</summary>
    public string AnthropicEndpoint { get; init; } = "https://api.anthropic.com/v1/messages";
    /// <summary>The OpenAI Chat Completions URL that requests are posted to.</summary>
    public string OpenAiEndpoint { get; init; } = "https://api.openai.com/v1/chat/completions";
}
