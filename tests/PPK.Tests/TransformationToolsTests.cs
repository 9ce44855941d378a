using AeccGeoidTool;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace PPK.Tests;

public class TransformationToolsTests
{
    [Fact]
    public void EcefToUtmAndBackReturnsThePosition()
    {
        // Made as RinexWindow makes it: the drawing's WKT and the main window's geoids.
        var wkt = GeoCoordinateSystem.Create("UTM84-54N").WktRepresentation;
        var tools = new TransformationTools(wkt, null, GeoidModelLibrary.GetGeoidLibrary()["World"]);
        var ecef = EcefUtilities.Llh2Ecef(new[] {35.13206, 139.62429, 50.0});

        var local = tools.Ecef2Local(ecef);

        // Easting, northing in zone 54 (central meridian 141 E) and the ellipsoidal height.
        Assert.Equal(374662.108, local[0], 2);
        Assert.Equal(3888554.187, local[1], 2);
        Assert.Equal(50.0, local[2], 3);
        var back = tools.Local2Ecef(local);
        for (var i = 0; i < 3; i++)
            Assert.Equal(ecef[i], back[i], 3);
    }

    [Fact]
    public void AnEmptyWktGivesZeros()
    {
        var tools = new TransformationTools("", null, null);

        Assert.Equal(new double[3], tools.Ecef2Local(new[] {-3978242.4348, 3382841.1715, 3649902.7667}));
    }
}
