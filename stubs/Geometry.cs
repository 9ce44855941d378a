// Stands in for the host (AutoCAD's Autodesk.AutoCAD.Geometry): the points, vectors and matrices
// the plug-in calls, doing the arithmetic their names say.
using System;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d other) => (other - this).Length;

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// Turns the vector by angle radians about axis, counter-clockwise looking down the axis.
        /// </summary>
        public Vector3d RotateBy(double angle, Vector3d axis) =>
            new Point3d(X, Y, Z).TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin)) - Point3d.Origin;

        internal Vector3d Normal() => new Vector3d(X / Length, Y / Length, Z / Length);

        internal Vector3d Cross(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
    }

    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);

        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        public static Vector2d operator *(Vector2d v, double f) => new Vector2d(v.X * f, v.Y * f);
    }

    public struct Scale3d
    {
        public Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// A 4 by 4 affine matrix, row major, applied to column points.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] _m;

        private Matrix3d(double[] m)
        {
            _m = m;
        }

        private double[] M => _m ?? new double[] {1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1};

        private static Matrix3d FromAxes(Vector3d x, Vector3d y, Vector3d z, Vector3d t) => new Matrix3d(new[]
        {
            x.X, y.X, z.X, t.X,
            x.Y, y.Y, z.Y, t.Y,
            x.Z, y.Z, z.Z, t.Z,
            0, 0, 0, 1
        });

        /// <summary>
        /// The plane's axes by the arbitrary axis rule of the drawing format: X is world Y or Z
        /// crossed with the normal, Y is the normal crossed with X.
        /// </summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            var n = normal.Normal();
            var world = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : Vector3d.ZAxis;
            var ax = world.Cross(n).Normal();
            return FromAxes(ax, n.Cross(ax), n, new Vector3d(0, 0, 0));
        }

        public static Matrix3d Displacement(Vector3d v) =>
            FromAxes(new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), Vector3d.ZAxis, v);

        internal static Matrix3d Scaling(Scale3d s) => FromAxes(new Vector3d(s.X, 0, 0), new Vector3d(0, s.Y, 0),
            new Vector3d(0, 0, s.Z), new Vector3d(0, 0, 0));

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.Normal();
            var c = Math.Cos(angle);
            var s = Math.Sin(angle);
            var t = 1 - c;
            var r = new Matrix3d(new[]
            {
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
                0, 0, 0, 1
            });
            return Displacement(center - Point3d.Origin) * r * Displacement(Point3d.Origin - center);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
            for (var k = 0; k < 4; k++)
                r[i * 4 + j] += a.M[i * 4 + k] * b.M[k * 4 + j];
            return new Matrix3d(r);
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public Matrix3d Inverse()
        {
            var a = (double[]) M.Clone();
            var inv = new Matrix3d(null).M;
            for (var col = 0; col < 4; col++)
            {
                var pivot = col;
                for (var row = col + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col]))
                        pivot = row;
                for (var k = 0; k < 4; k++)
                {
                    (a[col * 4 + k], a[pivot * 4 + k]) = (a[pivot * 4 + k], a[col * 4 + k]);
                    (inv[col * 4 + k], inv[pivot * 4 + k]) = (inv[pivot * 4 + k], inv[col * 4 + k]);
                }
                var d = a[col * 4 + col];
                for (var k = 0; k < 4; k++)
                {
                    a[col * 4 + k] /= d;
                    inv[col * 4 + k] /= d;
                }
                for (var row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    var f = a[row * 4 + col];
                    for (var k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= f * a[col * 4 + k];
                        inv[row * 4 + k] -= f * inv[col * 4 + k];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        internal Point3d Apply(Point3d p)
        {
            var m = M;
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3],
                m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7],
                m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
    }

    public class Point3dCollection : Collection<Point3d>
    {
    }

    public class IntegerCollection : Collection<int>
    {
    }
}
