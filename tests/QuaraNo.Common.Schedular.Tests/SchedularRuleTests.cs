/*
 * Tests the scheduler's matching rules at fixed moments rather than on a running service: a nested
 * subclass exposes the protected FindMatches and IsValid, so each rule is checked against one
 * chosen DateTime. Cases cover time windows that cross midnight, periods with a single bound, a
 * null or zero quantity, a LastRunOn at or after the check, and an item with no term.
 */
using Microsoft.Extensions.Logging.Testing;

namespace QuaraNo.Common.Schedular.Tests;

public class SchedularRuleTests
{
    /// <summary>
    /// Calls the service's protected checks with a fixed moment.
    /// </summary>
    private class CheckAt() : SchedularService(new SchedularContainer(), new FakeLogger())
    {
        public Dictionary<IScheduleItem, List<DateTime>> Matches(DateTime moment, IScheduleItem item) => FindMatches([item], moment);

        public bool Valid(IScheduleItemPeriod period, DateTime moment) => IsValid(period, moment);
    }

    private static readonly DateTime Day = new(2026, 12, 14);

    /// <summary>
    /// Start is inclusive and end exclusive, a start after the end wraps past midnight, and equal
    /// bounds match nothing; seconds are dropped, so with 10:00:30 to 10:05:45, 10:00:10 falls in
    /// minute 10:00 and counts, while 10:05:10 falls in the end minute and does not.
    /// </summary>
    [Theory]
    [InlineData("22:00", "06:00", "23:30", true)]
    [InlineData("22:00", "06:00", "05:59", true)]
    [InlineData("22:00", "06:00", "06:00", false)]
    [InlineData("09:00", "17:00", "09:00", true)]
    [InlineData("09:00", "17:00", "17:00", false)]
    [InlineData("10:00", "10:00", "10:00", false)]
    [InlineData("10:00:30", "10:05:45", "10:00:10", true)]
    [InlineData("10:00:30", "10:05:45", "10:05:10", false)]
    public void InBetweenMatchesToTheMinuteWithAnExclusiveEnd(string start, string end, string time, bool expected)
        => Assert.Equal(expected, Day.Add(TimeSpan.Parse(time)).InBetween(TimeSpan.Parse(start), TimeSpan.Parse(end)));

    [Fact]
    public void SingleBoundComparesAtFullPrecision()
    {
        var service = new CheckAt();
        var bound = new TimeSpan(10, 0, 30);
        var onlyStart = new ScheduleItemPeriod { TimeStart = bound };
        var onlyEnd = new ScheduleItemPeriod { TimeEnd = bound };

        // With only one bound the seconds count: twenty seconds before 10:00:30 is outside, unlike
        // the minute-level InBetween cases above.
        Assert.False(service.Valid(onlyStart, Day.AddSeconds(bound.TotalSeconds - 20)));
        Assert.True(service.Valid(onlyStart, Day.Add(bound)));
        Assert.True(service.Valid(onlyEnd, Day.AddSeconds(bound.TotalSeconds - 10)));
        Assert.False(service.Valid(onlyEnd, Day.Add(bound)));
    }

    [Theory]
    [InlineData(null)]
    [InlineData(0u)]
    public void NullOrZeroQuantityCountsAsOne(uint? quantity)
    {
        var lastRunOn = Day.AddHours(10);
        var item = new ScheduleItem { Term = SchedularTerm.Minute, Quantity = quantity, Catchup = SchedularCatchup.Gainup, LastRunOn = lastRunOn };

        // 210 seconds after the last run, minute steps at 60, 120 and 180 seconds are due, and the
        // fourth at 240 is not.
        var matches = new CheckAt().Matches(lastRunOn.AddSeconds(210), item);

        Assert.Equal([lastRunOn.AddMinutes(1), lastRunOn.AddMinutes(2), lastRunOn.AddMinutes(3)], matches[item]);
    }

    [Fact]
    public void LastRunOnAtOrAfterTheCheckSuspendsTheItem()
    {
        var moment = Day.AddHours(10);
        var service = new CheckAt();

        Assert.Empty(service.Matches(moment, new ScheduleItem { Term = SchedularTerm.Seconds, LastRunOn = moment }));
        Assert.Empty(service.Matches(moment, new ScheduleItem { Term = SchedularTerm.Seconds, LastRunOn = moment.AddDays(1) }));
    }

    [Fact]
    public void ItemWithoutTermRunsOnlyOnce()
        => Assert.Empty(new CheckAt().Matches(Day.AddHours(10), new ScheduleItem { LastRunOn = Day }));
}
