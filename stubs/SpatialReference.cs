// Stands in for the host (Autodesk.Infrastructure.SpatialReferenceMgd): coordinate systems by id
// and transformations between them, handed on to ProjNET. Ids: a full WKT, UTM84-<zone><N|S>
// (WGS 84 / UTM, built as WKT) and LL84 (WGS 84, degrees).
using System.Globalization;
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Autodesk.Infrastructure.SpatialReferenceMgd
{
    public class CoordinateReferenceSystemDefinition
    {
        private CoordinateReferenceSystemDefinition(string wkt)
        {
            Wkt = wkt;
            var system = System = new CoordinateSystemFactory().CreateFromWkt(wkt);
            // Degrees span the globe; a projected system gives no extents, so they stay at its
            // origin.
            if (system is GeographicCoordinateSystem)
            {
                MinX = -180;
                MinY = -90;
                MaxX = 180;
                MaxY = 90;
            }
        }

        /// <summary>
        /// The text it was made from: ProjNET's own WKT of a projected system does not read back.
        /// </summary>
        internal string Wkt { get; }
        internal CoordinateSystem System { get; }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }

        public static CoordinateReferenceSystemDefinition Load(string id)
        {
            if (id == "LL84")
                id = GeographicCoordinateSystem.WGS84.WKT;
            var utm = Regex.Match(id, @"^UTM84-(\d{1,2})([NS])$");
            if (utm.Success)
                id = UtmWkt(int.Parse(utm.Groups[1].Value), utm.Groups[2].Value == "N");
            return new CoordinateReferenceSystemDefinition(id);
        }

        private static string UtmWkt(int zone, bool north) => string.Format(CultureInfo.InvariantCulture,
            "PROJCS[\"WGS 84 / UTM zone {0}{1}\", GEOGCS[\"WGS 84\", DATUM[\"WGS_1984\", SPHEROID[\"WGS 84\", 6378137, 298.257223563]],"
            + " PRIMEM[\"Greenwich\", 0], UNIT[\"degree\", 0.0174532925199433]], PROJECTION[\"Transverse_Mercator\"],"
            + " PARAMETER[\"latitude_of_origin\", 0], PARAMETER[\"central_meridian\", {2}], PARAMETER[\"scale_factor\", 0.9996],"
            + " PARAMETER[\"false_easting\", 500000], PARAMETER[\"false_northing\", {3}], UNIT[\"metre\", 1]]",
            zone, north ? "N" : "S", zone * 6 - 183, north ? 0 : 10000000);
    }

    public static class CoordinateReferenceSystemUtil
    {
        public static CoordinateReferenceSystemDefinition GetCoordinateReferenceSystem(string wkt) =>
            CoordinateReferenceSystemDefinition.Load(wkt);
    }

    /// <summary>
    /// Geographic coordinates go in and come out as longitude (x), latitude (y), height (z).
    /// </summary>
    public class CoordinateReferenceSystemTransformation
    {
        private readonly CoordinateReferenceSystemDefinition _source;
        private readonly MathTransform _transform;

        private CoordinateReferenceSystemTransformation(CoordinateReferenceSystemDefinition source,
            CoordinateReferenceSystemDefinition target)
        {
            _source = source;
            _transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(source.System, target.System).MathTransform;
        }

        public static CoordinateReferenceSystemTransformation Load(CoordinateReferenceSystemDefinition source,
            CoordinateReferenceSystemDefinition target) => new(source, target);

        public static CoordinateReferenceSystemTransformation Load(string sourceId, string targetId) =>
            new(CoordinateReferenceSystemDefinition.Load(sourceId), CoordinateReferenceSystemDefinition.Load(targetId));

        public CoordinateReferenceSystemDefinition GetSource() => _source;

        public void Transform(ref double x, ref double y) => _transform.Transform(ref x, ref y);

        internal void Transform(ref double x, ref double y, ref double z) => _transform.Transform(ref x, ref y, ref z);
    }
}
