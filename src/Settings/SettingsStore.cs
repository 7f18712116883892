using System.Text.Json;

namespace MimeVik.Core.Settings;

/// <summary>
/// The JSON settings file. Keys are read without regard to case, so both <c>aiProvider</c> and
/// <c>AiProvider</c> work; enums are given by name, e.g. <c>"OpenAI"</c>.
/// </summary>
public sealed class SettingsStore
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Reads <paramref name="path"/>; a missing file gives the defaults.</summary>
    public SettingsStore(string path)
    {
        Current = File.Exists(path)
            ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path), Json) ?? new AppSettings()
            : new AppSettings();
    }

    public AppSettings Current { get; }
}
