using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Clipborder.App.Host;

/// <summary>
/// settings.json in the data folder, plain JSON; a missing file or key keeps the default. These
/// are the values UiStrings labels (MaxHistory, TriggerWindow, LongPress, Language, ExcludedApps).
/// </summary>
public sealed class AppSettings
{
    public int MaxHistory { get; init; } = 100;
    public int TriggerWindowMs { get; init; } = 400;
    public int LongPressMs { get; init; } = 500;
    /// <summary>"auto" (the OS UI language), or ja / en / zh-Hant / ko.</summary>
    public string Language { get; init; } = "auto";
    /// <summary>Process names, comma-separated, whose copies are not captured.</summary>
    public string ExcludedApps { get; init; } = "";

    public static AppSettings Load(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? new() : new();

    /// <summary>The language code for UiStrings.For: "auto" becomes the OS UI culture's code.</summary>
    public string LanguageCode()
    {
        if (Language != "auto") return Language;
        var culture = CultureInfo.CurrentUICulture;
        var traditional = culture.Name.StartsWith("zh-Hant", StringComparison.Ordinal) || culture.Name is "zh-TW" or "zh-HK" or "zh-MO";
        return traditional ? "zh-Hant" : culture.TwoLetterISOLanguageName;
    }

    public ISet<string> ExcludedAppSet() => new HashSet<string>(
        ExcludedApps.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries),
        StringComparer.OrdinalIgnoreCase);
}
