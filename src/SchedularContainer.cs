using System.Collections.Concurrent;

namespace QuaraNo.Common.Schedular;

/// <summary>
/// Defines a thread-safe container for storing and managing schedule items.
/// </summary>
/// <remarks>SchedularContainer provides methods to register new schedule items and retrieve the current
/// collection as a list. All operations are safe for concurrent use by multiple threads. The class is suitable for
/// scenarios where schedule items are added and accessed from different parts of an application simultaneously.</remarks>
public class SchedularContainer
{
    /// <summary>
    /// Registers the specified schedule item so that it can be managed by the scheduler.
    /// </summary>
    /// <param name="schedule">The IScheduleItem to register. Cannot be null.</param>
    public virtual void Register(IScheduleItem schedule)
    {
        // Each instance must be registered once. The same instance twice makes MatchMoments throw
        // on the duplicate dictionary key at every check.
        _ScheduleItems.Add(schedule);
    }

    /// <summary>
    /// Returns a list containing all items in the current collection.
    /// </summary>
    /// <returns>A new list of IScheduleItem objects representing the current schedule. The list will be empty if there are no
    /// items in the collection.</returns>
    public virtual List<IScheduleItem> ToList()
        => _ScheduleItems.ToList();

    /// <summary>
    /// The bag has no order, so items are matched and queued in no fixed sequence.
    /// </summary>
    protected ConcurrentBag<IScheduleItem> _ScheduleItems = [];
}
