/*
 * Converts positions between ECEF and a projected local system given as WKT, going through WGS 84
 * latitude/longitude and correcting the height by the difference between two geoid models. The
 * constructor loads both transform directions; if the WKT is empty or fails to load, they stay
 * null and the local conversions give zeros. Local2Ecef adds the geoid delta before Llh2Ecef, and
 * Ecef2Local subtracts it after Ecef2Llh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AeccGeoidTool;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PPK;

public class TransformationTools
{
    /// <summary>
    /// Static, so every instance shares one tool and each construction replaces it for all.
    /// </summary>
    private static GeoidElevationTool? _geoidElevationTool;
    private CoordinateReferenceSystemTransformation _transform2Local;
    private CoordinateReferenceSystemTransformation _transform2Wgs;

    public TransformationTools(string targetSysWkt, GeoidModelFile sourceGeoid, GeoidModelFile targetGeoid)
    {
        _geoidElevationTool = new GeoidElevationTool(sourceGeoid, targetGeoid);
        // Without a WKT the transforms stay null and TransformLocal and TransformWgs return zero
        // arrays.
        if (string.IsNullOrEmpty(targetSysWkt)) return;
        try
        {
            // Geographic WGS 84, the source of the local transform and the target of the inverse.
            const string sourceWkt =
                "GEOGCS[\"WGS 84\", DATUM[\"WGS_1984\", SPHEROID[\"WGS 84\", 6378137, 298.257223563, AUTHORITY[\"EPSG\", \"7030\"]],"
                + " AUTHORITY[\"EPSG\", \"6326\"]], PRIMEM[\"Greenwich\", 0, AUTHORITY[\"EPSG\", \"8901\"]], UNIT[\"degree\","
                + " 0.0174532925199433, AUTHORITY[\"EPSG\", \"9122\"]], AUTHORITY[\"EPSG\", \"4326\"]]";

            CoordinateReferenceSystemDefinition wgs84 = CoordinateReferenceSystemUtil.GetCoordinateReferenceSystem(sourceWkt);
            CoordinateReferenceSystemDefinition targetCrsDef =
                CoordinateReferenceSystemUtil.GetCoordinateReferenceSystem(targetSysWkt);
            _transform2Local = CoordinateReferenceSystemTransformation.Load(wgs84, targetCrsDef);
            _transform2Wgs = CoordinateReferenceSystemTransformation.Load(targetCrsDef, wgs84);
        }
        catch (Exception ex)
        {
            // A failure is only logged, leaving one or both transforms unset.
            Utilities.WriteDebugCatch(ex.Message);
        }
    }

    public double[] Local2Ecef(double[] local)
    {
        // TransformWgs returns latitude, longitude and height, the order Llh2Ecef takes.
        var xyz = TransformWgs(local);
        // The geoid delta, looked up at the geographic position (longitude, latitude) that the
        // models are gridded in, is added to the height from the projected transform before
        // converting to ECEF.
        var delta = _geoidElevationTool.GetElevationDelta(new Point3d(xyz[1], xyz[0], 0.0));
        xyz[2] += delta.Z;
        return EcefUtilities.Llh2Ecef(xyz.ToArray());
    }

    public double[] Ecef2Local(double[] xyz)
    {
        double[] local = new double[3];
        // A position of all zeros is returned as zeros without any conversion.
        if (xyz.SequenceEqual(local)) return local;
        var llh = EcefUtilities.Ecef2Llh(xyz);
        var delta = _geoidElevationTool.GetElevationDelta(new Point3d(llh[1], llh[0], 0.0));
        // Subtracting reverses the correction that Local2Ecef adds.
        llh[2] -= delta.Z;
        local = TransformLocal(llh);
        return local;
    }

    /// <summary>
    /// Takes latitude, longitude, height and gives the transform longitude as x and latitude as y;
    /// returns zeros when no transform is loaded or it throws.
    /// </summary>
    public double[] TransformLocal(IReadOnlyList<double> latLon)
    {
        double[] result = new double[3];
        try
        {
            if(_transform2Local is not null)
            {
                double x = latLon[1];
                double y = latLon[0];
                double z = latLon[2];
                Utils.TransformNoException(_transform2Local, ref x, ref y, ref z);
                result = new[] { x, y, z };
            }

        }
        catch (Exception)
        {
            Utilities.WriteDebugCatch("transform to local");
        }
        return result;
    }

    private double[] TransformWgs(IReadOnlyList<double> xyz)
    {
        double[] result = new double[3];
        try
        {
            if(_transform2Local is not null)
            {
                // Local coordinates come in as easting, northing, height, the transform's own order.
                double x = xyz[0];
                double y = xyz[1];
                double z = xyz[2];
                Utils.TransformNoException(_transform2Wgs, ref x, ref y, ref z);
                // Swapped back to latitude, longitude, height for Llh2Ecef.
                result = new[] { y, x, z };
            }

        }
        catch (Exception e)
        {
            Utilities.WriteDebugCatch("transform to wgs" + e.Message);
        }
        return result;
    }
}
