using DeskSuite.Localization;

namespace AncientDesk.App.Services;

/// <summary>UI translation helpers (Avalonia). Keys are the keys of each locale
/// file, e.g. Locales/fr.json — see <c>LanguageService</c>.
/// Agnostic from the data: these are the interface strings.
/// <para>Every lookup goes through the shared
/// <see cref="DeskSuite.Localization.Localizer"/>: one local source,
/// and a live switch via <see cref="Localizer.LanguageChanged"/>.</para></summary>
public static class L
{
    /// <summary>Translation of the given key.</summary>
    public static string T(string key) => Localizer.Current[key];

    /// <summary>Translation with format arguments (e.g. <c>{0}</c>).</summary>
    public static string F(string key, params object[] args) => Localizer.Current.Format(key, args);

    /// <summary>True if LANG = en (English UI).</summary>
    public static bool IsEnglish => Localizer.Current.Is("en");
}
