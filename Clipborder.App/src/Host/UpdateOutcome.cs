// ═══════════════════════════════════════════════════════════════════════════════
// Clipborder — Host/ClipboardHost.cs
// ═══════════════════════════════════════════════════════════════════════════════

using System.Windows;
using Clipborder.App;
using Clipborder.Core.Models;
using Clipborder.Platform.Windows;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Clipborder.App.Host;

/// <summary>
/// Int-backed outcomes an update step can report, numbered from zero in declaration order.
/// </summary>
internal enum UpdateOutcome
{
    /// <summary>
    /// Value 0, so default(UpdateOutcome) or an unassigned field reads as NotConfigured.
    /// </summary>
    NotConfigured,
    NotInstalled,
    Checking,
    Downloading,
    /// <summary>
    /// Value 4 from its position; reordering members changes every numeric value.
    /// </summary>
    None,
    ReadyRestart,
    Error
}
