/*
 * Maps a zero-based display position to a one-character selection label.
 */
namespace Clipborder.Core.Selection;

/// <summary>
/// 選択ラベルの採番。表示順に 1..9、次に小文字 a..z。
/// 大文字は使わない。大小区別のない OS でも衝突しないようにする。
/// </summary>
public static class LabelAllocator
{
    private const string Digits = "123456789";
    private const string Letters = "abcdefghijklmnopqrstuvwxyz";

    public static int MaxLabels => Digits.Length + Letters.Length;

    /// <summary>0 始まりの表示順から、対応するラベル文字列を返す。無ければ null。</summary>
    public static string? LabelFor(int index)
    {
        // Example: 0 gives "1", 8 gives "9", 9 gives "a" and 34 gives "z"; negatives and 35 or
        // more give null, matching MaxLabels of 35.
        if (index < 0) return null;
        if (index < Digits.Length) return Digits[index].ToString();
        var letterIndex = index - Digits.Length;
        if (letterIndex < Letters.Length) return Letters[letterIndex].ToString();
        return null;
    }
}
