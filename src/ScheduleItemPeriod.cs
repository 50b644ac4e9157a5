/*
 * Settable period bounds; a null day or time leaves that bound unrestricted.
 */
namespace QuaraNo.Common.Schedular;

public class ScheduleItemPeriod : IScheduleItemPeriod
{
    public virtual DayOfWeek? Day { get; set; }
    public virtual TimeSpan? TimeStart { get; set; }
    public virtual TimeSpan? TimeEnd { get; set; }
}
