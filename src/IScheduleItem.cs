namespace QuaraNo.Common.Schedular;

/// <summary>
/// The scheduler reads Term, Quantity, Catchup, Limits and LastRunOn at each check. It writes
/// LastRunOn when it queues and HasRun after a successful run, and it never resets HasRun.
/// </summary>
public interface IScheduleItem
{
    /// <summary>
    /// Shown in the error log when OnExecute throws.
    /// </summary>
    string? Label { get; set; }
    Type ServiceType { get; }
    /// <summary>
    /// Indicates that '<see cref="OnExecute"/>' has ran once
    /// </summary>
    bool HasRun { get; set; }
    /// <summary>
    /// Set to true to prevent this schedule from running
    /// </summary>
    bool Inactive { get; set; }
    /// <summary>
    /// Indicates when the schedule has ran last. Null indicates it has never ran
    /// </summary>
    DateTime? LastRunOn { get; set; }
    /// <summary>
    /// Indicates how the scheduler should behave when it missed a schedule. For example when the it's down or busy, but a schedule was planned to run.
    /// </summary>
    SchedularCatchup? Catchup { get; set; }
    /// <summary>
    /// Indicates the unit of the interval at which the schedule should be triggered, for example a day.
    /// </summary>
    SchedularTerm? Term { get; set; }
    /// <summary>
    /// Quantity to multiplay the <see cref="Term"/> timespan (1.day * 5) would set value 5
    /// </summary>
    uint? Quantity { get; set; }
    /// <summary>
    /// List of possible moments on which the <see cref="OnExecute"/> may run.
    /// </summary>
    List<IScheduleItemPeriod>? Limits { get; set; }
    /// <summary>
    /// When the scheduler has identified a schedule item to be ready for triggering, this Action is being called.
    /// </summary>
    Action<IScheduleItem, DateTime> OnExecute { get; set; }
}
