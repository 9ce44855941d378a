#define TRACE

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;

namespace PPK;

/// <summary>
///     General utility functions.
/// </summary>
public class Utilities
{
    /// <summary>
    ///     Returns the name of the current coordinate system for the drawing.
    /// </summary>
    /// <returns></returns>
    public static string GetCsFromDatabase()
    {
        return Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CGEOCS").ToString();

    }


    /// <summary>
    ///     convert Gpst to Utc
    /// </summary>
    /// <param name="gpstWeek"></param>
    /// <param name="gpstSeconds"></param>
    /// <param name="leapSeconds"></param>
    /// <returns></returns>
    public static DateTime Gpst2Utc(string gpstWeek, string gpstSeconds, int leapSeconds = 18)
    {
        // On a parse failure the result is DateTime ticks 0, and callers cannot tell this apart
        // from a real time.
        var date = new DateTime(0);
        if (!int.TryParse(gpstWeek, out var week)) return date;
        if (!double.TryParse(gpstSeconds, out var seconds)) return date;
        // Seconds of week are rounded to a tenth of a second before the offset is applied.
        seconds = Math.Round(seconds, 1);
        var start = new DateTime(1980, 1, 6, 0, 0, 0);

        // GPS time starts on 1980-01-06; week 2000 at 3600 s with 18 leap seconds gives 2018-05-06
        // 00:59:42.
        return start
            .AddDays(week * 7)
            .AddSeconds(seconds - leapSeconds);
    }

    /// <summary>
    ///     COnverts a filename to a wildcard filename
    /// </summary>
    /// <param name="fileNames"></param>
    /// <returns></returns>
    public static string AddWildcards(string[] fileNames)
    {
        var fileInfo = new FileInfo(fileNames[0]);
        return Path.ChangeExtension(fileInfo.FullName, ".*");
    }

    /// <summary>
    /// The lists are paired by index and both must hold the same count; this gives the sample
    /// covariance with an n-1 divisor, and fewer than 2 items breaks the division.
    /// </summary>
    public static double Covariance(List<double> listX, List<double> listY)
    {
        if (listX is null || listY is null) return 0;
        var xAvg = listX.Average();
        var yAvg = listY.Average();

        return listY.Select((t, i)
            => (listX[i] - xAvg) *
               (t - yAvg)).Sum() / (listY.Count -
                   1);
    }

    public static double StandardDeviation(List<double> values)
    {
        if (values is null) return 0;
        var valueCnt = values.Count;
        if (valueCnt <= 1) return 0;
        var avg = values.Average();
        // Divides by n, so this is the population standard deviation; lists of 0 or 1 items return
        // 0.
        return Math.Sqrt(values.Sum(d
            => Math.Pow(d - avg, 2)) /
                         valueCnt);
    }

    /// <summary>
    ///     Writes the message to debug console
    /// </summary>
    /// <param name="message"></param>
    internal static void WriteDebugCatch(string message)
    {
    }

    /// <summary>
    ///     Returns bool if the user has write permission to a directory
    /// </summary>
    /// <param name="folderPath">The folder path</param>
    /// <returns>Returns a bool indicating write permission denied or not allowed</returns>
    public static bool CheckFolderPermission(string folderPath)
    {
        var isWriteAccess = false;

        var path = $@"{folderPath}\\tempFile.tmp";

        if (!Directory.Exists(folderPath)) return false;
        try
        {
            var file = new FileStream(path, FileMode.Create, FileAccess.Write);
            file.WriteByte(0xff);
            file.Close();
            // check whether file is created or not
            if (File.Exists(path))
            {
                File.Delete(path);
                isWriteAccess = true;
            }
        }
        catch (Exception)
        {
            isWriteAccess = false;
        }

        return isWriteAccess;
    }

    public static bool IsNumeric(string value, out double result)
    {
        return double.TryParse(value, out result);
    }

    /// <summary>
    /// Anything other than a double yields an empty string; the spaced form drops the symbols so
    /// that DMStoDouble can parse it again.
    /// </summary>
    public static object FormatAngle(object value, bool spaced = false)
    {
        double angle;
        if (value is double d)
            angle = d;
        else
            return string.Empty;

        if (MainWindow.DegreeFormat == DegreeFormats.Dms)
        {
            var neg = angle < 0;
            // Rounding to 8 decimals first keeps values like 29.99999999 from showing as 29
            // degrees and 60 minutes.
            angle = Math.Round(Math.Abs(angle), 8, MidpointRounding.AwayFromZero);
            var deg = Math.Floor(angle);
            angle = Math.Round((angle - Math.Floor(angle)) * 60.0, 6);
            var decDeg = (angle - Math.Floor(angle)) * 60.0;
            angle = Math.Floor(angle);
            deg = neg ? -deg : deg;
            if (!spaced)
                return $"{deg}° {angle:00}' {decDeg:00.0000}\"";
            return $"{deg} {angle:00} {decDeg:00.00000}";
        }

        return $"{value:N9}";
    }

    /// <summary>
    /// Parses "d m s" separated by single spaces; the sign of the degrees applies to the whole
    /// value, so "-12 30 0" gives -12.5 and "-0 30 0" gives -0.5.
    /// </summary>
    public static double DMStoDouble(string text)
    {
        if (string.IsNullOrEmpty(text)) return 0.0;
        var txt = text.Split(' ');
        var len = txt.Length;
        if (len == 1) return Convert.ToDouble(text);
        var d = Convert.ToDouble(txt[0]);
        var neg = txt[0].StartsWith("-");
        d = Math.Abs(d);
        if (len >= 2) d += Convert.ToDouble(txt[1]) / 60.0;
        if (len >= 3) d += Convert.ToDouble(txt[2]) / 3600.0;
        if (neg) return -d;

        return d;
    }
}
