// Stands in for the host (Civil 3D's geoid library, AeccGeoidTool): one model covering the world
// with zero separation, so heights stay ellipsoidal; a null model is the ellipsoid itself.
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;

namespace AeccGeoidTool
{
    public enum ModelType
    {
        Gri
    }

    public class GeoidModelFile
    {
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
        public string FileName { get; internal set; }
        public ModelType GeoidModelType { get; internal set; }

        /// <summary>
        /// Bounds as latitude, longitude in degrees.
        /// </summary>
        public double[] MinPoint { get; internal set; }
        public double[] MaxPoint { get; internal set; }

        /// <summary>
        /// The geoid's height above the ellipsoid, metres, the same everywhere in the stand-in.
        /// </summary>
        internal double Separation { get; set; }
    }

    public static class GeoidModelLibrary
    {
        public static Dictionary<string, GeoidModelFile> GetGeoidLibrary() => new()
        {
            ["World"] = new GeoidModelFile
            {
                Name = "World",
                DisplayName = "World (ellipsoidal heights)",
                FileName = "",
                GeoidModelType = ModelType.Gri,
                MinPoint = new double[] {-90, -180},
                MaxPoint = new double[] {90, 180}
            }
        };
    }

    public class GeoidElevationTool
    {
        private readonly GeoidModelFile _source;
        private readonly GeoidModelFile _target;

        public GeoidElevationTool()
        {
        }

        public GeoidElevationTool(GeoidModelFile source, GeoidModelFile target)
        {
            _source = source;
            _target = target;
        }

        /// <summary>
        /// The geographic system the models are gridded in.
        /// </summary>
        public string GetDatumCS(CoordinateReferenceSystemDefinition coordinateSystem) => "LL84";

        /// <summary>
        /// The target model's separation less the source model's, as a vertical vector.
        /// </summary>
        public Vector3d GetElevationDelta(Point3d location) =>
            new(0, 0, (_target?.Separation ?? 0) - (_source?.Separation ?? 0));
    }

    public static class Utils
    {
        /// <summary>
        /// On failure the values stay as they were.
        /// </summary>
        public static void TransformNoException(CoordinateReferenceSystemTransformation transform,
            ref double x, ref double y, ref double z)
        {
            double tx = x, ty = y, tz = z;
            try
            {
                transform.Transform(ref tx, ref ty, ref tz);
            }
            catch (System.Exception)
            {
                return;
            }
            (x, y, z) = (tx, ty, tz);
        }
    }
}
