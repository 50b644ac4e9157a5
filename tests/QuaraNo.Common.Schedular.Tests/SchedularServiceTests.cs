using Microsoft.Extensions.Logging.Testing;

namespace QuaraNo.Common.Schedular.Tests;

public class SchedularServiceTests
{
    [Fact]
    public void RegisteredItemRunsOnceRightAfterStart()
    {
        using var ran = new ManualResetEventSlim();
        var handed = new List<DateTime>();
        var item = new ScheduleItem
        {
            Term = SchedularTerm.Minute,
            OnExecute = (_, time) => { handed.Add(time); ran.Set(); }
        };
        var before = DateTime.Now;
        using var service = new SchedularService(new SchedularContainer(), new FakeLogger());
        service.Register(item);

        service.Start();

        Assert.True(ran.Wait(10000));
        Assert.True(SpinWait.SpinUntil(() => item.HasRun, 5000));
        var checkTime = Assert.Single(handed);
        Assert.InRange(checkTime, before, DateTime.Now);
        Assert.Equal(checkTime, item.LastRunOn);
    }
}
