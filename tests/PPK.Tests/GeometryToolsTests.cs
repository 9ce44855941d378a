/*
 * Adds COGO points numbered 1000003, 5 and 12 through the create-points setting and expects
 * GetHighestNumber to return 12, passing over the number of a million or more.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using Xunit;

namespace PPK.Tests;

public class GeometryToolsTests
{
    [Fact]
    public void GetHighestNumberGivesTheHighestNumberBelowAMillion()
    {
        var civil = CivilApplication.ActiveDocument;
        var settings = civil.Settings.GetSettings<SettingsCmdCreatePoints>();
        foreach (var number in new uint[] {1000003, 5, 12})
        {
            settings.PointIdentity.NextPointNumber.Value = number;
            civil.CogoPoints.Add(new Point3d(number, 0, 0), true);
        }

        Assert.Equal(12u, GeometryTools.GetHighestNumber());
    }
}
