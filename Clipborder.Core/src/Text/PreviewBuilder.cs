using System.Text.RegularExpressions;

namespace Clipborder.Core.Text;

/// <summary>
/// One-line list preview: every run of white space becomes one space and the ends are trimmed.
/// A longer text is cut to maxLength characters, the last of which is '…'.
/// </summary>
public static class PreviewBuilder
{
    public static string Build(string text, int maxLength = 120)
    {
        var line = Regex.Replace(text, @"\s+", " ").Trim();
        return line.Length <= maxLength ? line : string.Concat(line.AsSpan(0, maxLength - 1), "…");
    }
}
