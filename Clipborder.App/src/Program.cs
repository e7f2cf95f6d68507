using System.Windows;
using Clipborder.App.Host;

namespace Clipborder.App;

public static class Program
{
    /// <summary>Runs the tray program until its Exit item shuts the application down.</summary>
    [STAThread]
    public static void Main()
    {
        var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        var host = new ClipboardHost(app);
        app.Run();
        GC.KeepAlive(host);
    }
}
