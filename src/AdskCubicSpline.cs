/*
 * Builds AutoCAD splines through sample points and reads a Y value at any X by intersecting the
 * spline with one shared vertical line.
 */
using System;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace PPK
{
    /// <summary>
    /// Spline creation and interpolation using AutoCAD spline entities.
    /// </summary>
// ReSharper disable InconsistentNaming
    internal class AdskCubicSpline
// ReSharper restore InconsistentNaming
    {
        private static double _x;

        /// <summary>
        /// One static vertical line is reused for every lookup. It starts at x = 0, which matches
        /// the starting value of _x.
        /// </summary>
        private static readonly Line _line = new Line(new Point3d(0, 0, 0), new Point3d(0, 1, 0));

        //==========================================================================================

        internal static Spline MakeSpline(Point3dCollection pts)
        {
            // An empty collection yields null. Otherwise the spline has order 4 and zero fit
            // tolerance.
            return pts.Count == 0 ? null : new Spline(pts, 4, 0.0);
        }

        //==========================================================================================

        internal static double InterpolateSpline(Spline spline, double x)
        {
            // The line is moved only when X differs from the last request, so repeated lookups at
            // one X skip the update.
            if (!x.Equals(_x))
            {
                _line.StartPoint = new Point3d(x, 0, 0);
                _line.EndPoint = new Point3d(x, 1, 0);
                _x = x;
            }

            var ptsin = new Point3dCollection();

            // ExtendArgument extends the unit-length line, so it acts as an infinite vertical at
            // X.
            spline.IntersectWith(_line, Intersect.ExtendArgument, ptsin, IntPtr.Zero, IntPtr.Zero);

            // Any count but exactly one intersection yields NaN.
            return ptsin.Count == 1 ? ptsin[0].Y : double.NaN;
        }
    }
}
