namespace Clipborder.Core.Triggers;

/// <summary>
/// Detects two quick Ctrl taps. A tap is a Ctrl press released within the long-press threshold
/// with no other key pressed in between; the second press must start within the interval limit
/// after the first release. Feed returns true once, on the release that completes the second tap.
/// </summary>
public sealed class CtrlDoubleTapDetector
{
    private readonly long _triggerWindowMs;
    private readonly long _longPressMs;
    private long? _pressStartMs;
    private long? _firstTapUpMs;

    public CtrlDoubleTapDetector(long triggerWindowMs, long longPressMs)
    {
        _triggerWindowMs = triggerWindowMs;
        _longPressMs = longPressMs;
    }

    public bool Feed(bool isCtrl, KeyTransition transition, long nowMs)
    {
        if (!isCtrl)
        {
            // Another key pressed in between cancels; releasing one does not.
            if (transition == KeyTransition.Down) Reset();
            return false;
        }

        if (transition == KeyTransition.Down)
        {
            // Auto-repeat downs while Ctrl is held do not restart the press.
            if (_pressStartMs is not null) return false;
            if (_firstTapUpMs is not null && nowMs - _firstTapUpMs > _triggerWindowMs) _firstTapUpMs = null;
            _pressStartMs = nowMs;
            return false;
        }

        if (_pressStartMs is null) return false;
        var heldMs = nowMs - _pressStartMs.Value;
        _pressStartMs = null;
        if (heldMs > _longPressMs)
        {
            Reset();
            return false;
        }

        if (_firstTapUpMs is null)
        {
            _firstTapUpMs = nowMs;
            return false;
        }

        Reset();
        return true;
    }

    public void Reset()
    {
        _pressStartMs = null;
        _firstTapUpMs = null;
    }
}
