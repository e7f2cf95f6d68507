/*
 * Unit tests for small pieces: selection labels, sequential queue order, the Ctrl double-tap
 * detector and the UI string lookup by language code.
 */
using Clipborder.App.Localization;
using Clipborder.Core.Models;
using Clipborder.Core.Selection;
using Clipborder.Core.Sequential;
using Clipborder.Core.Triggers;

namespace Clipborder.Core.Tests;

public sealed class SmallPartsTests
{
    [Fact]
    public void Labels_run_1_to_9_then_a_to_z()
    {
        Assert.Equal("1", LabelAllocator.LabelFor(0));
        // Index 9 is the first letter because indices 0 to 8 use the digits 1 to 9; one past the
        // last label, LabelFor gives null.
        Assert.Equal("a", LabelAllocator.LabelFor(9));
        Assert.Equal("z", LabelAllocator.LabelFor(LabelAllocator.MaxLabels - 1));
        Assert.Null(LabelAllocator.LabelFor(LabelAllocator.MaxLabels));
    }

    [Theory]
    [InlineData(SequentialMode.Fifo, "one", "two", "three")]
    [InlineData(SequentialMode.Filo, "three", "two", "one")]
    public void Sequential_queue_pops_in_mode_order(SequentialMode mode, params string[] expected)
    {
        var queue = new SequentialQueue();
        foreach (var text in new[] { "one", "two", "three" }) queue.Enqueue(text);

        Assert.Equal(expected, new[] { queue.PopNext(mode), queue.PopNext(mode), queue.PopNext(mode) });
        // After three pops the queue is empty, so a fourth PopNext returns null.
        Assert.Null(queue.PopNext(mode));
    }

    // Each step: isCtrl, down, time in ms. The last release is the one that may fire.
    [Theory]
    [InlineData(true, "C+0 C-100 C+300 C+350 C-400")]  // two quick taps, a held repeat ignored
    [InlineData(false, "C+0 C-100 C+600 C-700")]        // second press after the interval limit
    [InlineData(false, "C+0 C-600 C+700 C-800")]        // first press held past the long-press threshold
    [InlineData(false, "C+0 C-100 K+150 C+200 C-300")]  // another key between the taps
    public void Ctrl_double_tap_fires_only_on_two_quick_clean_taps(bool fires, string steps)
    {
        // Interval 400 ms, long press 500 ms. In the first case the first tap ends at 100 and the
        // next press starts at 300 (200 ≤ 400), the press at 350 is an auto-repeat, and the
        // release at 400 was held 100 ms, so it fires; in the second, 600 − 100 = 500 > 400 drops
        // the first tap.
        var detector = new CtrlDoubleTapDetector(400, 500);
        // A step such as "C+300" reads: C for Ctrl, any other letter for another key; + a press, -
        // a release; the rest the time in ms.
        var results = steps.Split(' ').Select(s =>
            detector.Feed(s[0] == 'C', s[1] == '+' ? KeyTransition.Down : KeyTransition.Up, long.Parse(s[2..]))).ToList();

        Assert.Equal(fires, results[^1]);
        // No step before the last may fire.
        Assert.DoesNotContain(true, results.SkipLast(1));
    }

    [Fact]
    public void Ctrl_double_tap_reset_forgets_the_first_tap()
    {
        var detector = new CtrlDoubleTapDetector(400, 500);
        detector.Feed(true, KeyTransition.Down, 0);
        detector.Feed(true, KeyTransition.Up, 100);
        detector.Reset();
        detector.Feed(true, KeyTransition.Down, 200);
        // After Reset the tap from 200 to 300 is only a first tap, so it cannot fire.
        Assert.False(detector.Feed(true, KeyTransition.Up, 300));
    }

    [Theory]
    [InlineData("ja", "終了")]
    [InlineData("en", "Exit")]
    [InlineData("zh-Hant", "結束")]
    [InlineData("ko", "종료")]
    [InlineData("auto", "終了")]
    [InlineData("EN", "終了")]
    public void Ui_strings_pick_the_language_and_fall_back_to_japanese(string code, string exit)
    {
        // "auto" is not resolved here and, like the upper-case "EN", falls back to Japanese,
        // because codes must match exactly.
        Assert.Equal(exit, UiStrings.For(code).TrayExit);
    }
}
