/*
 * Converts an ECEF position to latitude, longitude and height in degrees and metres, then back,
 * expecting the original coordinates to three decimals.
 */
using Xunit;

namespace PPK.Tests;

public class EcefUtilitiesTests
{
    [Fact]
    public void EcefToLlhAndBackReturnsThePosition()
    {
        // Station 3040's header position.
        var ecef = new[] {-3978242.4348, 3382841.1715, 3649902.7667};

        var llh = EcefUtilities.Ecef2Llh(ecef);

        Assert.Equal(35.132, llh[0], 3);
        Assert.Equal(139.624, llh[1], 3);
        var back = EcefUtilities.Llh2Ecef(llh);
        for (var i = 0; i < 3; i++)
            Assert.Equal(ecef[i], back[i], 3);
    }
}
