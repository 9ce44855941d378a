using System;
using System.Windows;
using PPK;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace PpkHost;

/// <summary>
/// Does the host's part: gives the drawing a coordinate system, loads the plug-in and runs the
/// command named by the argument (PostProcessKinematicSurvey, the default, or PpkReset).
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        Core.Application.SetSystemVariable("CGEOCS", "UTM84-54N");
        var app = new Application {ShutdownMode = ShutdownMode.OnLastWindowClose};
        new Initialization().Initialize();
        var commands = new Commands();
        if (args.Length > 0 && args[0] == "PpkReset")
        {
            commands.PpkReset();
            return;
        }
        commands.PpkUi();
        // Runs the dispatcher until the window closes; returns at once when the command opened none.
        if (app.Windows.Count > 0)
            app.Run();
    }
}
