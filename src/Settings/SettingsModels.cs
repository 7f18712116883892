using System.Text.Json.Serialization;

namespace MimeVik.Core.Settings;

/// <summary>List density.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Density>))]
public enum Density { Compact, Cozy, Roomy }

/// <summary>The AI provider.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<AiProvider>))]
public enum AiProvider { None, Anthropic, OpenAI }
