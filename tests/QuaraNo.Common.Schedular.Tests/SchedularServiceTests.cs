/*
 * Drives real SchedularService instances on their own threads and observes them through handlers
 * that enqueue each time they are handed, polling the queues with SpinWait up to a fifteen-second
 * limit. StartPastFirstCheck adds an every-second ticker and waits for its second run, so by the
 * time it returns the first check's runs have been handed over and the queues can be read. Tests
 * cover the first run after Start, catch-up modes, day and time limits, inactive items, a throwing
 * handler, changing the interval while running, and Stop.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;

namespace QuaraNo.Common.Schedular.Tests;

public class SchedularServiceTests
{
    // A run queued while the queue thread is not waiting is picked up up to ten seconds later.
    private const int Timeout = 15000;

    /// <summary>
    /// Minute item whose handler records each handed time; with no LastRunOn it runs at the first
    /// check.
    /// </summary>
    private static ScheduleItem Recorded(ConcurrentQueue<DateTime> handed) =>
        new() { Term = SchedularTerm.Minute, OnExecute = (_, time) => handed.Enqueue(time) };

    private static ScheduleItem EverySecond(ConcurrentQueue<DateTime> handed)
    {
        var item = Recorded(handed);
        item.Term = SchedularTerm.Seconds;
        item.Quantity = 1;
        return item;
    }

    /// <summary>
    /// Starts a service that checks every second, with a ticker that runs every second beside the
    /// items, and returns once the ticker has run twice: its second run is queued at a later check,
    /// so every run queued at the first check has been handed on by then.
    /// </summary>
    private static SchedularService StartPastFirstCheck(ILogger logger, params IScheduleItem[] items)
    {
        var ticks = new ConcurrentQueue<DateTime>();
        var service = new SchedularService(new SchedularContainer(), logger);
        foreach (var item in items)
        {
            service.Register(item);
        }
        service.Register(EverySecond(ticks));
        service.SetTimeoutSeconds(1);
        service.Start();
        Assert.True(SpinWait.SpinUntil(() => ticks.Count >= 2, Timeout));
        return service;
    }

    [Fact]
    public void RegisteredItemRunsOnceRightAfterStart()
    {
        var handed = new ConcurrentQueue<DateTime>();
        var item = Recorded(handed);
        var before = DateTime.Now;
        using var service = new SchedularService(new SchedularContainer(), new FakeLogger());
        service.Register(item);

        service.Start();

        Assert.True(SpinWait.SpinUntil(() => item.HasRun, Timeout));
        var checkTime = Assert.Single(handed);
        // The handed time lies between the moments before and after the run, and the same value is
        // written to LastRunOn.
        Assert.InRange(checkTime, before, DateTime.Now);
        Assert.Equal(checkTime, item.LastRunOn);
    }

    [Fact]
    public void MissedRunsAreCaughtUpByCatchupMode()
    {
        // 3.5 minutes back: Gainup gets every missed minute at 1, 2 and 3, while Latest and an
        // unset catchup both get only the last one at 3.
        var lastRunOn = DateTime.Now.AddMinutes(-3.5);
        var gainup = new ConcurrentQueue<DateTime>();
        var latest = new ConcurrentQueue<DateTime>();
        var unset = new ConcurrentQueue<DateTime>();
        IScheduleItem Item(ConcurrentQueue<DateTime> handed, SchedularCatchup? catchup)
        {
            var item = Recorded(handed);
            item.Quantity = 1;
            item.Catchup = catchup;
            item.LastRunOn = lastRunOn;
            return item;
        }

        using var service = StartPastFirstCheck(new FakeLogger(),
            Item(gainup, SchedularCatchup.Gainup), Item(latest, SchedularCatchup.Latest), Item(unset, null));

        Assert.Equal([lastRunOn.AddMinutes(1), lastRunOn.AddMinutes(2), lastRunOn.AddMinutes(3)], gainup);
        Assert.Equal([lastRunOn.AddMinutes(3)], latest);
        Assert.Equal([lastRunOn.AddMinutes(3)], unset);
    }

    [Fact]
    public void LimitsKeepItemsToTheirPeriods()
    {
        var now = DateTime.Now;
        var otherDay = new ConcurrentQueue<DateTime>();
        var today = new ConcurrentQueue<DateTime>();
        var blocked = Recorded(otherDay);
        // Three days ahead is never today's weekday, so this item is kept out and its LastRunOn
        // stays null.
        blocked.Limits = [new ScheduleItemPeriod { Day = now.AddDays(3).DayOfWeek }];
        var allowed = Recorded(today);
        allowed.Limits = [new ScheduleItemPeriod { Day = now.DayOfWeek, TimeStart = now.AddHours(-1).TimeOfDay, TimeEnd = now.AddHours(1).TimeOfDay }];

        using var service = StartPastFirstCheck(new FakeLogger(), blocked, allowed);

        Assert.Empty(otherDay);
        Assert.Null(blocked.LastRunOn);
        Assert.Single(today);
    }

    [Fact]
    public void InactiveItemIsNotRunAndKeepsItsLastRunOn()
    {
        var handed = new ConcurrentQueue<DateTime>();
        var lastRunOn = DateTime.Now.AddMinutes(-3.5);
        var item = Recorded(handed);
        // Inactive keeps it from running even with missed minutes pending, and LastRunOn is left
        // unchanged.
        item.Inactive = true;
        item.LastRunOn = lastRunOn;

        using var service = StartPastFirstCheck(new FakeLogger(), item);

        Assert.Empty(handed);
        Assert.Equal(lastRunOn, item.LastRunOn);
    }

    [Fact]
    public void FailingJobIsLoggedAndOthersStillRun()
    {
        var logger = new FakeLogger();
        var failing = new ScheduleItem
        {
            Label = "nightly export",
            Term = SchedularTerm.Minute,
            OnExecute = (_, _) => throw new InvalidOperationException("disk full")
        };

        // The ticker beside it runs twice before this returns.
        using var service = StartPastFirstCheck(logger, failing);

        // Exactly one log record: the failure, at Error level, naming the item label and carrying
        // the thrown exception; the ticker's runs add none.
        var record = Assert.Single(logger.Collector.GetSnapshot());
        Assert.Equal(LogLevel.Error, record.Level);
        Assert.Contains("nightly export", record.Message);
        Assert.IsType<InvalidOperationException>(record.Exception);
        // A run that throws is not counted as run.
        Assert.False(failing.HasRun);
    }

    [Fact]
    public void SetTimeoutSecondsOnARunningServiceChecksAtOnce()
    {
        var first = new ConcurrentQueue<DateTime>();
        var later = new ConcurrentQueue<DateTime>();
        using var service = new SchedularService(new SchedularContainer(), new FakeLogger());
        service.Register(Recorded(first));

        service.Start();

        // Wait until the service thread and its timer are up, so the timeout change below reaches
        // a running service.
        Assert.True(service.WaitForThreadStart(Timeout));
        Assert.True(service.WaitForTimerStart(Timeout));
        // The first check took its list of items before it queued this run.
        Assert.True(SpinWait.SpinUntil(() => !first.IsEmpty, Timeout));
        // Registered after the first check took its item list, so only a later check can run it.
        service.Register(Recorded(later));
        // A thirty-second interval would put the next check beyond the fifteen-second wait, so
        // this passes only if SetTimeoutSeconds triggers a check at once.
        service.SetTimeoutSeconds(30);
        Assert.True(SpinWait.SpinUntil(() => !later.IsEmpty, Timeout));
    }

    [Fact]
    public void StoppedServiceRunsNoMore()
    {
        var handed = new ConcurrentQueue<DateTime>();
        var service = new SchedularService(new SchedularContainer(), new FakeLogger());
        service.Register(EverySecond(handed));
        service.SetTimeoutSeconds(1);
        service.Start();
        Assert.True(SpinWait.SpinUntil(() => !handed.IsEmpty, Timeout));

        // With one-second checks, three quiet seconds after Stop show that no further checks run.
        service.Stop();

        var count = handed.Count;
        Assert.False(SpinWait.SpinUntil(() => handed.Count > count, 3000));
    }
}
