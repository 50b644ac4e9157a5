/*
 * One queued run: an item and timestamps for its callback.
 */
namespace QuaraNo.Common.Schedular;

public class ScheduleQueueContainer
{
    public IScheduleItem Instance { get; set; }
    public DateTime? Moment { get; set; }
    public DateTime? RunTime { get; set; }
}
