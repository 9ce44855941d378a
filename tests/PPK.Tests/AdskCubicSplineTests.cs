/*
 * Interpolates a two-point spline with northings near 3.9 million and expects the midpoint,
 * 3888559.187, at x = 5 to six decimals.
 */
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace PPK.Tests;

public class AdskCubicSplineTests
{
    [Fact]
    public void InterpolateSplineKeepsTheMillimetresOfALargeCoordinate()
    {
        var pts = new Point3dCollection();
        pts.Add(new Point3d(0, 3888554.187, 0));
        pts.Add(new Point3d(10, 3888564.187, 0));

        var y = AdskCubicSpline.InterpolateSpline(AdskCubicSpline.MakeSpline(pts), 5);

        Assert.Equal(3888559.187, y, 6);
    }
}
