/*
 * Registers three schedule items on a scheduler that logs to the console, lets it check every
 * second for five seconds, then stops it; each handler prints the item's label and the time it was
 * handed.
 */
using Microsoft.Extensions.Logging;
using QuaraNo.Common.Schedular;

using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
var service = new SchedularService(new SchedularContainer(), loggerFactory.CreateLogger<SchedularService>());

static void Print(IScheduleItem item, DateTime time) => Console.WriteLine($"{item.Label}: {time:HH:mm:ss}");

service.Register(new ScheduleItem { Label = "Every 2 seconds", Term = SchedularTerm.Seconds, Quantity = 2, OnExecute = Print });
service.Register(new ScheduleItem
{
    Label = "Catch-up",
    Term = SchedularTerm.Minute,
    Catchup = SchedularCatchup.Gainup,
    LastRunOn = DateTime.Now.AddMinutes(-3.5),
    OnExecute = Print
});
service.Register(new ScheduleItem
{
    Label = "Failing",
    Term = SchedularTerm.Minute,
    OnExecute = (item, time) =>
    {
        Print(item, time);
        throw new InvalidOperationException("this job always fails");
    }
});

service.SetTimeoutSeconds(1);
service.Start();
Thread.Sleep(TimeSpan.FromSeconds(5));
service.Stop();
