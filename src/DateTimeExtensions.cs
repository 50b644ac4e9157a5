/*
 * Extension helpers that truncate a DateTime to a whole second or millisecond, add whole weeks,
 * and test a time-of-day window.
 */
namespace QuaraNo.Common.Schedular;

public static class DateTimeExtensions
{
    public static DateTime RoundToSecond(this DateTime datetime) => datetime.AddTicks(-(datetime.Ticks % TimeSpan.TicksPerSecond));

    public static DateTime RoundToMilliseconds(this DateTime datetime) =>
        datetime.AddTicks(-(datetime.Ticks % TimeSpan.TicksPerMillisecond));

    public static DateTime AddWeeks(this DateTime dateTime, int weeks)
        => dateTime.AddDays(7 * weeks);

    public static bool InBetween(this DateTime dateTime, TimeSpan start, TimeSpan end)
    {
        var time = dateTime.TimeOfDay;
        var startToMinute = new TimeSpan(start.Hours, start.Minutes, 0);
        var endToMinute = new TimeSpan(end.Hours, end.Minutes, 0);

        // Bounds drop seconds; a start later than the end wraps past midnight, so 22:00–02:00
        // accepts 23:30 and 01:00 but rejects 12:00.
        if (startToMinute > endToMinute)
        {
            return (startToMinute <= time) || (time < endToMinute);
        }

        return (startToMinute <= time) && (time < endToMinute);
    }
}
