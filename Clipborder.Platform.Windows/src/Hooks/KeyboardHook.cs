/*
 * Installs a global low-level keyboard hook that feeds every key transition to a Ctrl double-tap
 * detector and, in sequential modes, intercepts Ctrl+V. Events tagged with InjectedSentinel, as
 * Win32Paster's injected keys are, skip all processing and are passed on. An intercepted Ctrl+V
 * raises PasteIntercepted. Both its V down and its matching V up are kept from the target
 * application. Every other event goes on to the next hook.
 */
using System.Runtime.InteropServices;
using Clipborder.Core.Triggers;
using Clipborder.Platform.Windows.Interop;

namespace Clipborder.Platform.Windows.Hooks;

public sealed class KeyboardHook : IDisposable
{
    /// <summary>
    /// Holds the delegate handed to native code so the garbage collector cannot reclaim it while
    /// the hook is installed.
    /// </summary>
    private readonly NativeMethods.HookProc _proc;
    private readonly CtrlDoubleTapDetector _detector;
    private nint _hook;
    private bool _disposed;
    private bool _ctrlDown;

    public KeyboardHook(CtrlDoubleTapDetector? detector = null)
    {
        // A registration failure throws, so every constructed instance has an installed hook.
        _detector = detector ?? new CtrlDoubleTapDetector(400, 500);
        _proc = HookCallback;
        nint hMod = NativeMethods.GetModuleHandleW(null);
        _hook = NativeMethods.SetWindowsHookExW(NativeMethods.WH_KEYBOARD_LL, _proc, hMod, 0);
        if (_hook == nint.Zero)
            throw new InvalidOperationException("キーボードフックの登録に失敗しました。");
    }

    public event EventHandler? DoubleTapDetected;

    public void ResetTrigger()
    {
        _detector.Reset();
    }

    /// <summary>
    /// Set when a V down is swallowed, so the following V up is swallowed too and the target never
    /// sees an unmatched key up.
    /// </summary>
    private bool _swallowNextVUp;

    public Core.Models.SequentialMode Mode { get; set; }
    public Func<bool>? HasQueuedItems { get; set; }
    public event EventHandler? PasteIntercepted;

    private nint HookCallback(int nCode, nint wParam, nint lParam)
    {
        try
        {
            if (nCode >= 0)
            {
                var data = Marshal.PtrToStructure<NativeMethods.KBDLLHOOKSTRUCT>(lParam);
                if (data.dwExtraInfo != NativeMethods.InjectedSentinel)
                {
                    int msg = (int)wParam;
                    bool isDown = msg == NativeMethods.WM_KEYDOWN || msg == NativeMethods.WM_SYSKEYDOWN;
                    bool isUp = msg == NativeMethods.WM_KEYUP || msg == NativeMethods.WM_SYSKEYUP;
                    if (isDown || isUp)
                    {
                        uint vk = data.vkCode;
                        bool isCtrl = vk is NativeMethods.VK_CONTROL or NativeMethods.VK_LCONTROL or NativeMethods.VK_RCONTROL;
                        // Ctrl state follows the last transition of the left, right or generic
                        // Ctrl key, so a key up from any of them clears it.
                        if (isCtrl) _ctrlDown = isDown;

                        // 順次方式有効時に Ctrl+V のダウンイベントを横取りする
                        if (Mode != Core.Models.SequentialMode.Normal && vk == 0x56)
                        {
                            // Interception needs a key down, Ctrl held and a queue reported as
                            // non-empty; a missing HasQueuedItems callback counts as empty.
                            if (isDown && _ctrlDown && (HasQueuedItems?.Invoke() ?? false))
                            {
                                _swallowNextVUp = true;
                                // V is still another key for the detector, so this Ctrl press is no tap.
                                _detector.Reset();
                                PasteIntercepted?.Invoke(this, EventArgs.Empty);
                                return 1; // Ctrl+V ダウンをターゲットアプリに渡さない
                            }
                            if (isUp && _swallowNextVUp)
                            {
                                _swallowNextVUp = false;
                                return 1; // 対応するキーアップも抑止
                            }
                        }

                        var transition = isDown ? KeyTransition.Down : KeyTransition.Up;
                        // Non-Ctrl keys are fed too, with isCtrl false, so the detector sees every
                        // transition with a millisecond tick timestamp.
                        if (_detector.Feed(isCtrl, transition, Environment.TickCount64))
                            DoubleTapDetected?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        catch { }
        // Exceptions are swallowed above so the event still reaches the next hook.
        return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        if (_hook != nint.Zero)
        {
            NativeMethods.UnhookWindowsHookEx(_hook);
            _hook = nint.Zero;
        }
    }
}
