/*
 * Checks the static Utilities helpers through xUnit: GPS week and seconds to UTC with leap
 * seconds, degree-minute-second text to decimal degrees, population standard deviation, sample
 * covariance and a folder permission check. Each test stands alone and shares no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PPK.Tests;

public class UtilitiesTests
{
    [Fact]
    public void Gpst2UtcTakesWeekSecondsAndLeapSeconds()
    {
        // Week 2000 plus 3600 s is 01:00:00 GPS time, so without a third argument 18 leap seconds
        // come off.
        Assert.Equal(new DateTime(2018, 5, 6, 0, 59, 42), Utilities.Gpst2Utc("2000", "3600"));
        // Seconds are rounded to a tenth before the leap seconds come off.
        Assert.Equal(new DateTime(2005, 4, 2, 0, 0, 17), Utilities.Gpst2Utc("1316", "518430.04", 13));
    }

    [Theory]
    [InlineData("x", "3600")]
    [InlineData("2000", "")]
    public void Gpst2UtcGivesTicksZeroWhenATextIsNoNumber(string week, string seconds)
    {
        Assert.Equal(new DateTime(0), Utilities.Gpst2Utc(week, seconds));
    }

    [Theory]
    [InlineData("12 30 0", 12.5)]
    [InlineData("-12 30 0", -12.5)]
    [InlineData("-0 30 0", -0.5)]
    [InlineData("12 30", 12.5)]
    [InlineData("-12.25", -12.25)]
    [InlineData("", 0.0)]
    public void DmsToDoubleAppliesTheSignOfTheDegreesToTheWhole(string text, double expected)
    {
        Assert.Equal(expected, Utilities.DMStoDouble(text), 9);
    }

    [Fact]
    public void StandardDeviationIsThePopulationOne()
    {
        // Mean 5, squared deviations sum to 32, 32 / 8 = 4 and the root is 2; dividing by 7 would
        // not give 2.
        Assert.Equal(2.0, Utilities.StandardDeviation(new List<double> {2, 4, 4, 4, 5, 5, 7, 9}), 12);
        Assert.Equal(0.0, Utilities.StandardDeviation(new List<double> {3}));
        Assert.Equal(0.0, Utilities.StandardDeviation(null));
    }

    [Fact]
    public void CovarianceIsTheSampleOne()
    {
        var x = new List<double> {1, 2, 3, 4};
        // Deviations -1.5, -0.5, 0.5, 1.5 give squares summing to 5, divided by n - 1 = 3.
        Assert.Equal(5.0 / 3, Utilities.Covariance(x, x), 12);
        Assert.Equal(-5.0 / 3, Utilities.Covariance(x, new List<double> {4, 3, 2, 1}), 12);
        Assert.Equal(0.0, Utilities.Covariance(x, null));
    }

    [Fact]
    public void CheckFolderPermissionRefusesAMissingFolder()
    {
        Assert.False(Utilities.CheckFolderPermission(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
    }
}
