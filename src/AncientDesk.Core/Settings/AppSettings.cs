namespace AncientDesk.Core.Settings;

/// <summary>User settings, saved as a whole by <see cref="ISettingsStore"/>.</summary>
public sealed class AppSettings
{
    public VisionProvider VisionProvider { get; set; }
    public string? AnthropicApiKey { get; set; }
    public string? OpenAiApiKey { get; set; }
    public string? ClaudeModel { get; set; } = "claude-haiku-4-5";
    public string? OpenAiModel { get; set; } = "gpt-4o";
    public string? Language { get; set; }
    public bool LanguageChosen { get; set; }
    public bool ShowTicker { get; set; } = true;
}
