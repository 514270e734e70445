using System.Globalization;
using AncientDesk.Core.Settings;
using DeskSuite.Localization;

namespace AncientDesk.App.Services;

/// <summary>UI language selection, backed by the shared
/// <see cref="DeskSuite.Localization.Localizer"/>.
/// Persistence: the Language setting in settings.json, via <see cref="ISettingsStore"/>.</summary>
public sealed class LanguageService
{
    private readonly ISettingsStore _store;
    private readonly Localizer _localizer;
    /// <summary>The system culture, read before the constructor aligns the thread cultures with
    /// the saved language.</summary>
    private readonly CultureInfo _systemCulture = CultureInfo.CurrentUICulture;

    public string Current => _localizer.Language;

    public bool IsEnglish => _localizer.Is("en");

    /// <summary>Languages offered by the UI switcher: the App only offers what it
    /// can translate.</summary>
    public IReadOnlyList<LanguageInfo> Available => _localizer.Languages;

    /// <summary>Compatibility surface: <see cref="Localizer.LanguageChanged"/>.</summary>
    public event Action? Changed;

    /// <summary>Singleton instance — what <see cref="L"/> goes through.</summary>
    public LanguageService(ISettingsStore store)
        : this(store, Localizer.Current)
    {
    }

    /// <summary>Explicit localizer (tests, alternative singletons).</summary>
    public LanguageService(ISettingsStore store, Localizer localizer)
    {
        _store = store;
        _localizer = localizer;
        // Restores the saved language before any UI reads a translation, then aligns the thread
        // cultures with it.
        _localizer.SetLanguage(_store.Load().Language);
        ApplyCulture();
        // The handler is never removed, so this service stays subscribed for the localizer's
        // lifetime.
        _localizer.LanguageChanged += () =>
        {
            ApplyCulture();
            Changed?.Invoke();
        };
    }

    /// <summary>Keeps framework behaviours (DeskSuite.UI widgets use CurrentCulture:
    /// month names, Today/Prev/Next) in sync with the translated calendar format.</summary>
    private void ApplyCulture()
    {
        var culture = _localizer.Culture;
        // The Default thread cultures also cover threads started later, not just the current one.
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    public void Set(string language)
    {
        // An unsupported or unchanged language leaves settings untouched.
        if (!_localizer.SetLanguage(language))
            return;
        var s = _store.Load();
        // Stores the localizer's normalised language rather than the raw argument.
        s.Language = _localizer.Language;
        _store.Save(s);
    }

    /// <summary>First run without a saved choice: pick fr or en from the system culture.</summary>
    public void ApplyFirstRunDetection()
    {
        var s = _store.Load();
        if (s.LanguageChosen)
            return;
        // Set saves the detected language through its own Load/Save, so settings are reloaded here
        // to avoid overwriting it with the stale copy.
        Set(_localizer.Detect(_systemCulture));
        s = _store.Load();
        // Marked chosen even when detection matched the current language, so detection runs only
        // once.
        s.LanguageChosen = true;
        _store.Save(s);
    }
}
