/*
 * Reads RINEX observation headers with RinexFileInformation: the RINEX 2 sample in the data
 * folder, and a RINEX 3 file written to a new temporary folder with and without TIME OF LAST OBS.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PPK.Tests;

public class RinexFileInformationTests
{
    [Fact]
    public void ReadsTheHeaderTheLastEpochAndTheNavigationFile()
    {
        var receiver = new RinexFileInformation(Path.Combine("data", "07590920.05o"));

        Assert.Equal("0759", receiver.Name);
        Assert.Equal(new[] {-3976219.5082, 3382372.5671, 3652512.9849}, receiver.Pos);
        Assert.Equal(new double[3], receiver.Ant);
        Assert.Equal(new DateTime(2005, 4, 2, 0, 0, 0), receiver.StartTimeFile);
        // The header has no TIME OF LAST OBS: the last RINEX 2 epoch line gives it.
        Assert.Equal(new DateTime(2005, 4, 2, 0, 4, 30), receiver.EndTimeFile);
        // Until they are set, the start and end times are the file's own.
        Assert.Equal(receiver.StartTimeFile, receiver.StartTime);
        Assert.Equal(receiver.EndTimeFile, receiver.EndTime);
        // The observation file comes first, followed by its navigation file, the same name ending
        // in n.
        Assert.EndsWith("07590920.05o", receiver.FileNames[0]);
        Assert.Equal(new[] {"07590920.05n"}, receiver.FileNames.Skip(1).Select(Path.GetFileName));
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 5)]
    public void TakesTheEndFromTimeOfLastObsElseFromTheLastRinex3Epoch(bool lastObsInHeader, int endMinute)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(folder, "rx3.obs");
        // Pads the fields to 60 columns, where RINEX puts the header label.
        string Line(string fields, string label) => fields.PadRight(60) + label;
        // The epochs at 23:59:30 and 00:02 have flag 0, and the one at 00:03 has flag 4, which in
        // RINEX introduces header lines (here one COMMENT) rather than observations, so without
        // TIME OF LAST OBS the end is 00:02.
        File.WriteAllLines(file, new[]
        {
            Line("     3.04           OBSERVATION DATA    M", "RINEX VERSION / TYPE"),
            Line("", "MARKER NAME"),
            Line("  1000.0000  2000.0000  3000.0000", "APPROX POSITION XYZ"),
            Line("        1.5000        0.1000        0.2000", "ANTENNA: DELTA H/E/N"),
            Line("  2020    11    30    23    59   30.0000000     GPS", "TIME OF FIRST OBS"),
            lastObsInHeader ? Line("  2020    12     1     0     5    0.0000000     GPS", "TIME OF LAST OBS") : "",
            Line("", "END OF HEADER"),
            "> 2020 11 30 23 59 30.0000000  0  1",
            "G01  20000000.000",
            "> 2020 12 01 00 02  0.0000000  0  1",
            "G01  20000000.000",
            "> 2020 12 01 00 03  0.0000000  4  1",
            Line("", "COMMENT")
        });

        var receiver = new RinexFileInformation(file);

        // An empty MARKER NAME leaves the file's name.
        Assert.Equal("rx3", receiver.Name);
        // DELTA H/E/N of 1.5, 0.1 and 0.2 comes back as east, north, height.
        Assert.Equal(new[] {0.1, 0.2, 1.5}, receiver.Ant);
        Assert.Equal(new DateTime(2020, 11, 30, 23, 59, 30), receiver.StartTimeFile);
        Assert.Equal(new DateTime(2020, 12, 1, 0, endMinute, 0), receiver.EndTimeFile);
        // Only the observation file is listed, since nothing else is in the folder.
        Assert.Equal(new[] {file}, receiver.FileNames);
    }
}
