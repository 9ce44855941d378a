using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PPK;

/// <summary>
/// A receiver: its RINEX observation file, the navigation files beside it and its role.
/// </summary>
public class RinexFileInformation
{
    /// <summary>
    /// Epoch lines: RINEX 2 " yy mm dd hh mm ss.sssssss  f", RINEX 3 "> yyyy mm dd hh mm ss.sssssss  f";
    /// flags 0 and 1 carry observations.
    /// </summary>
    private static readonly Regex EpochLine2 =
        new(@"^ (\d\d) ([ \d]\d) ([ \d]\d) ([ \d]\d) ([ \d]\d) ([ \d]\d\.\d{7})  [01]");
    private static readonly Regex EpochLine3 =
        new(@"^> (\d{4}) ([ \d]\d) ([ \d]\d) ([ \d]\d) ([ \d]\d) ([ \d]\d\.\d{7})  [01]");

    /// <summary>
    /// Reads the header of the observation file, and its last epoch when the header gives no
    /// TIME OF LAST OBS; lists the file and those beside it that Utilities.AddWildcards matches.
    /// </summary>
    public RinexFileInformation(string observationFile)
    {
        observationFile = Path.GetFullPath(observationFile);
        Name = Path.GetFileNameWithoutExtension(observationFile);
        using var lines = File.ReadLines(observationFile).GetEnumerator();
        while (lines.MoveNext())
        {
            var line = lines.Current;
            var label = line.Length > 60 ? line.Substring(60).Trim() : "";
            var fields = line.Length > 60 ? line.Substring(0, 60) : line;
            if (label == "END OF HEADER") break;
            switch (label)
            {
                case "MARKER NAME":
                    if (fields.Trim().Length > 0) Name = fields.Trim();
                    break;
                case "APPROX POSITION XYZ":
                    Pos = Numbers(fields, 3);
                    break;
                case "ANTENNA: DELTA H/E/N":
                    var hen = Numbers(fields, 3);
                    Ant = new[] {hen[1], hen[2], hen[0]};
                    break;
                case "TIME OF FIRST OBS":
                    StartTimeFile = HeaderTime(fields);
                    break;
                case "TIME OF LAST OBS":
                    EndTimeFile = HeaderTime(fields);
                    break;
            }
        }
        if (EndTimeFile == default)
        {
            EndTimeFile = StartTimeFile;
            while (lines.MoveNext())
            {
                var epoch = EpochLine2.Match(lines.Current);
                if (!epoch.Success) epoch = EpochLine3.Match(lines.Current);
                if (epoch.Success) EndTimeFile = EpochTime(epoch);
            }
        }
        StartTime = StartTimeFile;
        EndTime = EndTimeFile;

        var pattern = Utilities.AddWildcards(new[] {observationFile});
        FileNames.Add(observationFile);
        FileNames.AddRange(Directory.GetFiles(Path.GetDirectoryName(pattern), Path.GetFileName(pattern))
            .Where(f => f != observationFile).OrderBy(f => f));
    }

    private static double[] Numbers(string fields, int count) =>
        fields.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(count)
            .Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();

    private static DateTime HeaderTime(string fields)
    {
        var f = Numbers(fields, 6);
        return new DateTime((int) f[0], (int) f[1], (int) f[2], (int) f[3], (int) f[4], 0).AddSeconds(f[5]);
    }

    private static DateTime EpochTime(Match epoch)
    {
        var year = int.Parse(epoch.Groups[1].Value);
        // Two-digit years: 80-99 are 1980-1999, the rest 2000-2079.
        if (year < 100) year += year >= 80 ? 1900 : 2000;
        int Field(int i) => int.Parse(epoch.Groups[i].Value.Trim());
        return new DateTime(year, Field(2), Field(3), Field(4), Field(5), 0)
            .AddSeconds(double.Parse(epoch.Groups[6].Value, CultureInfo.InvariantCulture));
    }

    public string Name { get; set; }
    public ReceiverRole Role { get; set; }

    /// <summary>
    /// The observation file first, then the navigation files.
    /// </summary>
    public List<string> FileNames { get; set; } = new();

    /// <summary>
    /// Approximate position, ECEF metres.
    /// </summary>
    public double[] Pos { get; set; } = new double[3];

    /// <summary>
    /// Antenna offsets east, north, up in metres; [2] is the antenna height.
    /// </summary>
    public double[] Ant { get; set; } = new double[3];

    /// <summary>
    /// First and last observation in the file, GPS time.
    /// </summary>
    public DateTime StartTimeFile { get; set; }
    public DateTime EndTimeFile { get; set; }

    /// <summary>
    /// The window chosen for processing.
    /// </summary>
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
