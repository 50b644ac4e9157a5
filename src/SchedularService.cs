using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;

namespace QuaraNo.Common.Schedular;

/// <summary>
/// Performs a provided task on a schedule
/// </summary>
public class SchedularService : IDisposable
{
    /// <summary>
    /// Container of all <see cref="IScheduleItem"/>s
    /// </summary>
    public readonly SchedularContainer Container;
    /// <summary>
    /// Default logger of <see cref="SchedularService"/>
    /// </summary>
    public readonly ILogger Logger;
    /// <summary>
    /// 0 is running and 1 is stopping. It is only ever read and written through Interlocked.
    /// </summary>
    protected int _shutdown = 0;
    protected Timer? _timer = null;
    protected Thread? _queueThread = null;
    /// <summary>
    /// The default is one schedule check per minute.
    /// </summary>
    protected int _timerTimeoutSeconds = 60;

    protected ConcurrentQueue<ScheduleQueueContainer> _queue = [];
    // Use ManualResetEvent as signal

    protected ManualResetEvent _waitShutdown = new(false);
    /// <summary>
    /// Pulsed by QueueSchedule to wake HandleQueued early. Set is followed at once by Reset, so
    /// only a thread already waiting is released.
    /// </summary>
    protected ManualResetEvent _waitQueued = new(false);

    protected ManualResetEvent _waitForTimerStart = new(false);
    protected ManualResetEvent _waitForThreadStart = new(false);

    public SchedularService(SchedularContainer container, ILogger logger)
    {
        // A null container is replaced by an empty one, so Register and ToList never see null.
        Container = container ?? new SchedularContainer();
        Logger = logger;
    }

    /// <summary>
    /// Sets the interval at which the scheduler checks for eligible schedule items.
    /// </summary>
    /// <remarks>If the scheduler is active, the specified timeout is applied immediately; otherwise, the
    /// value is stored for use when the scheduler starts. Call this method to customize how frequently the scheduler
    /// evaluates tasks for execution.</remarks>
    /// <param name="seconds">The interval, in seconds, between scheduler checks. Values below one are treated as one.</param>
    public virtual void SetTimeoutSeconds(int seconds)
    {
        _timerTimeoutSeconds = Math.Max(1, seconds);
        // A zero due time forces an immediate check with the new period.
        _timer?.Change(TimeSpan.Zero, TimerTimeout);
    }

    /// <summary>
    /// Blocks the current thread until the scheduler thread has started or the specified timeout elapses.
    /// </summary>
    /// <param name="timeout">The maximum time, in milliseconds, to wait for the thread to start. Specify -1 to wait indefinitely.</param>
    /// <returns>true if the thread started within the specified time; otherwise, false.</returns>
    public virtual bool WaitForThreadStart(int timeout) => _waitForThreadStart.WaitOne(timeout);

    /// <summary>
    /// Blocks the current thread until the timer for the scheduler has started or the specified timeout elapses.
    /// </summary>
    /// <param name="timeout">The maximum time, in milliseconds, to wait for the timer to start. Specify -1 to wait indefinitely, or 0 to test
    /// the state without blocking.</param>
    /// <returns>true if the timer started within the specified timeout; otherwise, false.</returns>
    public virtual bool WaitForTimerStart(int timeout) => _waitForTimerStart.WaitOne(timeout);

    public virtual int QueueCount => _queue.Count;

    /// <summary>
    /// Starts the required timer and the queue thread for the object.
    /// </summary>
    /// <remarks>Call this method to begin timer-based operations and queue processing. This method should
    /// be invoked only once; subsequent calls may result in undefined behavior. Ensure any required resources are
    /// initialized before calling Start.</remarks>
    public virtual void Start()
    {
        // The timer's due time is zero, so it may enqueue work before the queue thread exists. The
        // queue keeps it until the thread starts.
        CreateTimer();
        CreateQueueThread();
    }

    protected virtual void CreateTimer()
        => _timer = new Timer(ValidateSchedule, null, TimeSpan.Zero, TimerTimeout);

    protected virtual void CreateQueueThread()
    {
        _queueThread = new Thread(HandleQueued);
        _queueThread.Start();
    }

    protected virtual TimeSpan TimerTimeout => new(0, 0, _timerTimeoutSeconds);

    /// <summary>
    /// Shuts down all worker and timer threads gracefully.
    /// </summary>
    /// <remarks>This method signals all background threads to stop and waits for them to finish before
    /// returning. Once shutdown is requested, no new work will be processed. If threads do not complete within the
    /// allotted time, further actions may be required. This method can only be called once during the application's
    /// lifetime; subsequent calls have no effect.</remarks>
    public virtual void Stop()
    {
        // Set first, so the queue thread sees the flag and exits its loops.
        Interlocked.Exchange(ref _shutdown, 1);

        if (_timer != null)
        {
            // Stops further callbacks before disposing.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _timer.Dispose();
            _timer = null;

            // Wait for all threads to exit...
            _waitShutdown.WaitOne(5000);
            // The queue thread is only awaited when a timer existed, and for at most five seconds.
            _queueThread = null;
        }
    }

    /// <summary>
    /// Releases all resources used by the current instance of the class.
    /// </summary>
    /// <remarks>Call this method when the instance is no longer needed to free unmanaged resources and
    /// perform other cleanup operations. After calling Dispose, the instance should not be used.</remarks>
    public virtual void Dispose() => Stop();

    /// <summary>
    /// A CompareExchange that never changes the value, used as an atomic read.
    /// </summary>
    protected virtual bool ShutdownRequested => Interlocked.CompareExchange(ref _shutdown, 0, 0) != 0;

    /// <summary>
    /// Registers a new or existing schedule item into the schedular
    /// </summary>
    /// <param name="schedule">Instance implementing <see cref="IScheduleItem"/></param>
    public virtual void Register(IScheduleItem schedule) => Container.Register(schedule);

    protected virtual void ValidateSchedule(object? state)
    {
        _waitForTimerStart.Set();

        // Timer callbacks run on the thread pool and can overlap when a check outlasts the period.
        // The lock serialises them.
        lock (this)
        {
            MatchAndExecute(Container.ToList(), DateTime.Now);
        }
    }

    protected virtual Dictionary<IScheduleItem, List<DateTime>> FindMatches(List<IScheduleItem> schedule, DateTime moment)
    {
        var proposals = MatchMoments(schedule, moment);

        // Windows are checked against the check moment only, not against each proposed time.
        return MatchScheduleOnLimits(proposals, moment);
    }

    protected virtual void MatchAndExecute(List<IScheduleItem> schedule, DateTime moment)
    {
        var matches = FindMatches(schedule, moment);

        if (matches.IsEmpty())
        {
            return;
        }

        ExecuteSchedule(matches, moment);
    }

    protected virtual Dictionary<IScheduleItem, List<DateTime>> MatchMoments(List<IScheduleItem> scheduleItems, DateTime moment)
    {
        Dictionary<IScheduleItem, List<DateTime>> proposals = [];

        foreach (var schedule in scheduleItems)
        {
            // Never ran, run on next moment
            if (!schedule.LastRunOn.HasValue)
            {
                // An item that never ran gets a single proposal at the current check.
                proposals.Add(schedule, [moment]);
                continue;
            }

            var list = CreateProposalList(schedule, moment, schedule.LastRunOn.Value);

            if (!list.IsEmpty())
            {
                proposals.Add(schedule, list!);
            }
        }

        return proposals;
    }

    protected virtual List<DateTime>? CreateProposalList(IScheduleItem schedule, DateTime moment, DateTime lastRunOn)
    {
        // A LastRunOn at or after the check suspends the item until that time passes.
        if (lastRunOn >= moment)
        {
            // Last run on is in the future. Skip!
            return null;
        }

        List<DateTime> list = [];

        // A null or zero Quantity counts as 1.
        var quantity = (int)Math.Max(1, schedule.Quantity.GetValueOrDefault(1));

        // We start from the last run on and increment following each other until we exceed moment.
        DateTime proposalDateTime = lastRunOn;
        // Steps from LastRunOn by Term × Quantity up to and including the moment. With Minute, 1,
        // last 10:00:00 and moment 10:03:30, this gives 10:01, 10:02 and 10:03.
        while ((proposalDateTime = GetNext(schedule.Term, quantity, proposalDateTime)) <= moment)
        {
            list.Add(proposalDateTime);
        }

        // Gainup keeps all three times, 10:01, 10:02 and 10:03. A null Catchup falls back to
        // Latest.
        if (schedule.Catchup.GetValueOrDefault(SchedularCatchup.Latest) == SchedularCatchup.Gainup)
        {
            return list;
        }

        // Latest keeps only 10:03.
        if (list.Count() <= 1)
        {
            // There's only one. Anything before (if any) hasn't been set. It will be picked up later in time.
            return list;
        }

        // SchedularCatchup.Latest
        return list.TakeLast().ToList(); // Limit to just one, the latest proposal.
    }

    protected virtual DateTime GetNext(SchedularTerm? term, int quantity, DateTime from)
    {
        // A null Term has no next time, so an item without one runs only once.
        if (!term.HasValue)
        {
            return DateTime.MaxValue;
        }

        if (term.HasValue)
        {
            return term switch
            {
                SchedularTerm.Annual => from.AddYears(quantity),
                SchedularTerm.Monthly => from.AddMonths(quantity),
                SchedularTerm.Weekly => from.AddWeeks(quantity),
                SchedularTerm.Daily => from.AddDays(quantity),
                SchedularTerm.Hourly => from.AddHours(quantity),
                SchedularTerm.Minute => from.AddMinutes(quantity),
                SchedularTerm.Seconds => from.AddSeconds(quantity),
                SchedularTerm.Milliseconds => from.AddMilliseconds(quantity),
                _ => throw new NotSupportedException(),
            };
        }

        throw new NotSupportedException();
    }

    protected virtual Dictionary<IScheduleItem, List<DateTime>> MatchScheduleOnLimits(Dictionary<IScheduleItem, List<DateTime>> schedules, DateTime moment)
        => schedules
            .Where(m => m.Key.Limits.IsEmpty()
            || m.Key.Limits?.FirstOrDefault(l => IsValid(l, moment)) != null)
            .ToDictionary(k => k.Key, v => v.Value);

    protected virtual bool IsValid(IScheduleItemPeriod model, DateTime moment)
    {
        // A day mismatch rejects the period, whatever its times are.
        if (model.Day != null && model.Day != moment.DayOfWeek)
        {
            return false;
        }

        // Only with both bounds set is matching to the minute and able to wrap past midnight.
        if (model.TimeStart != null && model.TimeEnd != null)
        {
            return moment.InBetween(model.TimeStart.Value, model.TimeEnd.Value);
        }

        // A single bound is compared at full precision, with start inclusive and end exclusive.
        if (model.TimeStart != null && model.TimeStart > moment.TimeOfDay)
        {
            return false;
        }

        if (model.TimeEnd != null)
        {
            return model.TimeEnd > moment.TimeOfDay;
        }

        return true;
    }

    protected virtual void ExecuteSchedule(Dictionary<IScheduleItem, List<DateTime>> scheduleItems, DateTime moment)
    {
        foreach (var kvp in scheduleItems)
        {
            // Inactive items are skipped before LastRunOn is touched, so they catch up once
            // reactivated.
            if (kvp.Key.Inactive == true)
            {
                continue;
            }

            // LastRunOn becomes the check moment, not the last proposal, and is set before the job
            // runs. After a check at 10:03:30, the next proposals are 10:04:30, 10:05:30 and so
            // on.
            if (!kvp.Key.LastRunOn.HasValue || kvp.Key.LastRunOn.Value < moment)
            {
                kvp.Key.LastRunOn = moment;

                // Voer uit en laat weten dat dit item in de toekomst niet eerder uitgevoerd mag worden dan nu
            }

            // Per proposal execute. For example 1 a minute.
            foreach (var proposal in kvp.Value)
            {
                QueueSchedule(kvp.Key, proposal, moment);
            }
        }
    }

    /// <summary>
    /// ExecuteSchedule passes the proposal as moment and the check time as runTime.
    /// </summary>
    protected virtual void QueueSchedule(IScheduleItem schedule, DateTime moment, DateTime runTime)
    {
        var runInstance = new ScheduleQueueContainer
        {
            Instance = schedule,
            Moment = moment,
            RunTime = runTime
        };

        _queue.Enqueue(runInstance);

        // If the thread is not waiting, the item is picked up on its next pass, at most ten
        // seconds later.
        _waitQueued.Set();
        _waitQueued.Reset();
    }

    protected virtual void HandleQueued()
    {
        _waitForThreadStart.Set();

        while (!ShutdownRequested)
        {
            // Items run one at a time in queue order. Once shutdown is requested, the rest stay in
            // the queue.
            while (!ShutdownRequested && _queue.TryDequeue(out var item))
            {
                var schedule = item.Instance;

                try
                {
                    // The callback receives the proposal time. It falls back to the check time,
                    // then to now.
                    schedule.OnExecute?.Invoke(schedule, item.Moment ?? item.RunTime ?? DateTime.Now);
                    // HasRun is set only when no exception was thrown, including when OnExecute is
                    // null.
                    schedule.HasRun = true;
                }
                catch (Exception ex)
                {
                    // A failing job is logged and does not stop the loop.
                    Logger?.LogError(ex, $"Exception on executing schedule {schedule.Label}: {ex.Message}");
                }
            }

            if (ShutdownRequested)
            {
                break;
            }

            _waitQueued.WaitOne(10000);
        }

        // Lets Stop return before its five-second limit.
        _waitShutdown.Set();
    }
}
