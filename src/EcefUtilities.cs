/*
 * Converts between Earth-centred Cartesian coordinates and latitude, longitude and height on a
 * reference ellipsoid, using the constants declared here. Both methods take and return
 * three-element arrays, with angles in degrees.
 */
using System;

namespace PPK;

/// <summary>
/// ECEF/LLH Conversions
/// From https://gssc.esa.int/navipedia/index.php/Ellipsoidal_and_Cartesian_Coordinates_Conversion
/// LATITUDE AND LONGITUDE IN DEGREES
/// </summary>
public class EcefUtilities
{
    private const double Fl = 298.257223563;
    private const double A = 6378137;
    private const double ESquared = 0.00669437999014;
    private static readonly double ASquared = Math.Pow(A, 2);

    /// <summary>
    /// ECEF Coordinates to LLH coordinates
    /// </summary>
    /// <param name="ecef"></param>
    /// <returns></returns>
    public static double[] Ecef2Llh(double[] ecef)
    {
        double x = ecef[0];
        double y = ecef[1];
        double z = ecef[2];

        // The local a holds the square root of A²(1 − e²), and b holds its square. ep is derived
        // from them.
        var a = Math.Sqrt(ASquared * (1 - ESquared)) ;
        var b = Math.Pow(a, 2);
        var ep = Math.Sqrt((ASquared - b) / b);
        var p = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
        // The auxiliary angle th lets latitude be found in closed form without iteration.
        var th = Math.Atan2(A * z, a * p);
        var lon = Math.Atan2(y, x);
        var lat = Math.Atan2(z + Math.Pow(ep, 2) * a * Math.Pow(Math.Sin(th), 3),
            p - (ESquared * A) * Math.Pow(Math.Cos(th), 3));
        var n = A / Math.Sqrt(1 - ESquared * Math.Pow(Math.Sin(lat), 2));
        // Height is the distance along the normal beyond the radius n found at the computed
        // latitude.
        var alt = p / Math.Cos(lat) - n;

        lon %= 2 * Math.PI;

        // convert to degrees
        lat *= (180 / Math.PI);
        lon *= (180 / Math.PI);

        // Returns the values in the order latitude, longitude, height.
        return new[] { lat, lon, alt };
    }

    /// <summary>
    /// LLH cooridinates to ECEF
    /// </summary>
    /// <param name="plh"></param>
    /// <returns></returns>
    public static double[] Llh2Ecef(double[] plh)
    {
        var xyz = new double[3];
        var lat = 0.017453292519943295 * plh[0];
        var lon = 0.017453292519943295 * plh[1];

        // rm is the ellipsoid radius at the given latitude. For example, at latitude 0 and
        // longitude 0 with height 0, rm equals A, and the result is (6378137, 0, 0).
        var rm = (A / Math.Sqrt(1 - .00669437999014133 * Math.Sin(lat) * Math.Sin(lat)));

        xyz[0] = (rm + plh[2]) * Math.Cos(lat) * Math.Cos(lon);
        xyz[1] = (rm + plh[2]) * Math.Cos(lat) * Math.Sin(lon);
        xyz[2] = (rm * 0.99330562000985867 + plh[2]) * Math.Sin(lat);

        return xyz;
    }
}
