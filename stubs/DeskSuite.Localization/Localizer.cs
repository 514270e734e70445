// Stand-in for the maker's shared DeskSuite.Localization library, which is not available here.
// Only the members this project calls: translations are read from embedded Locales/<lang>.json files.
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace DeskSuite.Localization;

/// <summary>A language the UI can be switched to.</summary>
public sealed record LanguageInfo(string Code, string Name)
{
    public override string ToString() => Name;
}

/// <summary>Key → text lookup for the current UI language, with a live switch.</summary>
public sealed class Localizer
{
    public static Localizer Current { get; } = new();

    private readonly Dictionary<string, Dictionary<string, string>> _tables = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<LanguageInfo> _languages = new();

    public string Language { get; private set; } = "fr";
    public CultureInfo Culture => CultureInfo.GetCultureInfo(Language);
    public IReadOnlyList<LanguageInfo> Languages => _languages;
    public event Action? LanguageChanged;

    /// <summary>Text of the key in the current language; an unknown key returns the key.</summary>
    public string this[string key] =>
        _tables.TryGetValue(Language, out var table) && table.TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object[] args) => string.Format(Culture, this[key], args);

    public bool Is(string lang) => string.Equals(Language, Normalize(lang), StringComparison.OrdinalIgnoreCase);

    /// <summary>Switches the language; false when it is unsupported or already current.</summary>
    public bool SetLanguage(string? lang)
    {
        var code = Normalize(lang);
        if (code is null || !_tables.ContainsKey(code) || Is(code)) return false;
        Language = code;
        LanguageChanged?.Invoke();
        return true;
    }

    /// <summary>English for an English system culture, French otherwise.</summary>
    public string Detect(CultureInfo culture) => culture.TwoLetterISOLanguageName == "en" ? "en" : "fr";

    /// <summary>Reads every embedded resource named Locales/&lt;lang&gt;.json (a flat JSON object of key → text).</summary>
    public void LoadEmbedded(Assembly assembly)
    {
        foreach (var name in assembly.GetManifestResourceNames())
        {
            var n = name.Replace('\\', '.').Replace('/', '.');
            var at = n.LastIndexOf("Locales.", StringComparison.OrdinalIgnoreCase);
            if (at < 0 || !n.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) continue;
            var code = n[(at + "Locales.".Length)..^".json".Length].ToLowerInvariant();
            using var stream = assembly.GetManifestResourceStream(name)!;
            _tables[code] = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new();
            if (_languages.All(l => l.Code != code))
                _languages.Add(new LanguageInfo(code, CultureInfo.GetCultureInfo(code).NativeName));
        }
    }

    private static string? Normalize(string? lang) =>
        string.IsNullOrWhiteSpace(lang) ? null : lang.Trim()[..Math.Min(2, lang.Trim().Length)].ToLowerInvariant();
}
