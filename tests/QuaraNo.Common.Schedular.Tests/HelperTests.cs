/*
 * Checks the date extensions that truncate and add weeks, and the sequence extensions for null or
 * empty input and taking the last element.
 */
namespace QuaraNo.Common.Schedular.Tests;

public class HelperTests
{
    [Fact]
    public void DateHelpersTruncateAndAddWeeks()
    {
        var time = new DateTime(2026, 12, 14, 10, 0, 0, 900);

        Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0), time.RoundToSecond());
        // Five ticks are below one millisecond, so truncating gives back the 900 ms time.
        Assert.Equal(time, time.AddTicks(5).RoundToMilliseconds());
        Assert.Equal(new DateTime(2026, 12, 28, 10, 0, 0, 900), time.AddWeeks(2));
    }

    [Fact]
    public void SequenceHelpers()
    {
        Assert.True(((int[]?)null).IsEmpty());
        Assert.True(Array.Empty<int>().IsEmpty());
        Assert.False(new[] { 1 }.IsEmpty());
        Assert.Empty(Array.Empty<int>().TakeLast());
        Assert.Equal([3], new[] { 1, 2, 3 }.TakeLast());
    }
}
