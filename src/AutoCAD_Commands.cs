/*
 * Registers the AutoCAD commands that open the post-processing window and reset its settings.
 * Before opening the window, PpkUi checks, in order, the time check, an already visible window,
 * the RTKLib executable beside the assembly, and the drawing's coordinate system. The window is
 * kept in _mw so that the command can be refused while it is visible and so that Dispose can close
 * it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using PPK.Properties;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace PPK;

/// <summary>
/// Both lifecycle hooks are empty. The interface only requires that they exist.
/// </summary>
public class Initialization : IExtensionApplication
{
    public void Initialize()
    {
    }

    public void Terminate()
    {
    }
}

/// <summary>
/// AutoCAD Commands
/// </summary>

public class Commands : IDisposable
{
    private readonly Settings _settings = Settings.Default;

    private MainWindow _mw;

    [CommandMethod("PostProcessKinematicSurvey")]
    public void PpkUi()
    {
        // The shown TimeBombCheck always returns false, so this never stops the command.
        if (TimeBombCheck())
            return;

        // A window that is closed or hidden does not block the command and is replaced by a new
        // one.
        if (_mw is {IsVisible: true})
            return;
            
        //ensure RTKLib is in the app directory.
        var assembly = Assembly.GetExecutingAssembly();
        var rtkLibPath = assembly.Location;
        // Strips the module file name from the assembly path and keeps the trailing separator. For
        // example, C:\Apps\PPK.dll becomes C:\Apps\, so the executable name can be appended
        // directly.
        rtkLibPath = rtkLibPath.Remove(rtkLibPath.Length - assembly.ManifestModule.Name.Length);
        var filePath = rtkLibPath + "rnx2rtkp_win64.exe";
        if (!File.Exists(filePath))
        {
            MessageBox.Show(string.Format("RTKLib file is missing from " + rtkLibPath), "Install Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

            
            

        // An empty CGEOCS value means the drawing has no coordinate system assigned.
        if (Equals(Application.GetSystemVariable("CGEOCS"), ""))
        {
            MessageBox.Show("No Coordinate System set in this drawing", "Post Process Kinematic Data",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        _mw = new MainWindow();
        Application.ShowModelessWindow(_mw);
    }

    [CommandMethod("PpkReset")]
    public void PpkReset()
    {
        var taskDialog = new PpkTaskDialog();
        var result = taskDialog.CreateTaskDialog(
            "This will restore all settings to the defaults", "",
            false, new[] {"Reset", "Cancel"}, false, Application.MainWindow.Handle,
            Autodesk.Windows.TaskDialogIcon.Information, "Post Process Kinematic Data");

        // Only a result of 1 continues. Any other result leaves the settings untouched.
        if (result != 1)
            return;

        _settings.Reset();
        // Saving after Reset makes the defaults persist beyond this session.
        _settings.Save();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;
        // Errors while closing the window are logged, not rethrown, so disposal still completes.
        try
        {
            _mw?.Close();

        }
        catch (Exception ex)
        {
            Utilities.WriteDebugCatch(ex.Message);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public static bool TimeBombCheck()
    {
        return false;
    }
}
