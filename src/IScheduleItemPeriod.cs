namespace QuaraNo.Common.Schedular;

/// <summary>
/// Null bounds leave that side open. Both bounds set compare to the minute and may wrap past
/// midnight. A single bound compares at full precision.
/// </summary>
public interface IScheduleItemPeriod
{
    /// <summary>
    /// The DayOfWeek in which <see cref="IScheduleItem.OnExecute"/> may be called. Null assumes any day.
    /// </summary>
    DayOfWeek? Day { get; set; }
    /// <summary>
    /// The earliest time on a <see cref="DayOfWeek"/> in which <see cref="IScheduleItem.OnExecute"/> may be called. Null assumes the beginning of the day.
    /// </summary>
    TimeSpan? TimeStart { get; set; }
    /// <summary>
    /// The latest time on a <see cref="DayOfWeek"/> in which <see cref="IScheduleItem.OnExecute"/> may be called. Null assumes the end of the day.
    /// </summary>
    TimeSpan? TimeEnd { get; set; }
}
