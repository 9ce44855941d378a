/*
 * Checks PropertyFilter.Passes against the GpsPointInformation property it names, for each filter
 * type on a Q of 5, and for text in Description.
 */
using Xunit;

namespace PPK.Tests;

public class PropertyFilterTests
{
    /// <summary>
    /// With Q at 5, GreaterThan 5 and Between 5 and 6 both fail, so the lower bound itself does not
    /// pass.
    /// </summary>
    [Theory]
    [InlineData(FilterType.Equal, "5", null, true)]
    [InlineData(FilterType.Equal, "1", null, false)]
    [InlineData(FilterType.GreaterThan, "4.5", null, true)]
    [InlineData(FilterType.GreaterThan, "5", null, false)]
    [InlineData(FilterType.Between, "4", "6", true)]
    [InlineData(FilterType.Between, "5", "6", false)]
    [InlineData(FilterType.Unfiltered, null, null, true)]
    public void ANumberPassesByTheFilterType(FilterType type, string value1, string value2, bool passes)
    {
        var filter = new PropertyFilter {PropertyName = nameof(GpsPointInformation.Q), Type = type, Value1 = value1, Value2 = value2};

        Assert.Equal(passes, filter.Passes(new GpsPointInformation {Q = 5}));
    }

    [Fact]
    public void AValueThatIsNotANumberFails()
    {
        // NotEqual fails a value that does not read as a number, instead of treating it as
        // unequal, while "2" passes.
        var filter = new PropertyFilter {PropertyName = nameof(GpsPointInformation.Description), Type = FilterType.NotEqual, Value1 = "1"};

        Assert.False(filter.Passes(new GpsPointInformation {Description = "rover"}));
        Assert.True(filter.Passes(new GpsPointInformation {Description = "2"}));
    }
}
