/*
 * Settable implementation of the schedule item contract, with every member virtual so subclasses
 * can override it.
 */
namespace QuaraNo.Common.Schedular;

public class ScheduleItem : IScheduleItem
{
    public virtual string? Label { get; set; }
    /// <summary>
    /// Exposes a nullable, settable type where the interface only requires a getter.
    /// </summary>
    public virtual Type? ServiceType { get; set; }
    public virtual bool HasRun { get; set; }
    public virtual bool Inactive { get; set; }
    public virtual DateTime? LastRunOn { get; set; }
    public virtual SchedularCatchup? Catchup { get; set; }
    public virtual SchedularTerm? Term { get; set; }
    public virtual uint? Quantity { get; set; }
    public virtual List<IScheduleItemPeriod>? Limits { get; set; }
    public virtual Action<IScheduleItem, DateTime> OnExecute { get; set; }
}
