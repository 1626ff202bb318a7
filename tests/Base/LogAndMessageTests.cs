/*
 * Checks two shared services. NLogHelper writes the level and module tags, the message and the
 * exception text to a single .log file in a new folder, and drops lines below the level set.
 * MessageCenter passes a published message to every handler subscribed to its key, and stops once
 * those handlers unsubscribe or are disposed.
 */
using Base.MessageCenter;
using Brireria.Base.Log;

namespace Brireria.Tests.Base;

public class LogAndMessageTests
{
    [Fact]
    public void NLogHelper_WritesModuleMessageAndException_AndHonoursLevel()
    {
        var folder = Path.Combine(Path.GetTempPath(), "brireria-log-" + Guid.NewGuid().ToString("N"));
        NLogHelper.Init(folder);
        try
        {
            NLogHelper.LogInfo(LogModuleType.Device, "device online A1");
            NLogHelper.LogError("publish failed", new InvalidOperationException("disk full"));
            // From here Info is below the level, so the next line must not reach the file. The
            // finally block restores Debug because the level is shared with later tests.
            NLogHelper.SetLogLevel(NLogDevel.Error);
            NLogHelper.LogInfo("hidden info line");

            var text = File.ReadAllText(Directory.GetFiles(folder, "*.log").Single());
            Assert.Contains("[INFO] [Device]", text);
            Assert.Contains("device online A1", text);
            Assert.Contains("disk full", text);
            Assert.DoesNotContain("hidden info line", text);
        }
        finally
        {
            NLogHelper.SetLogLevel(NLogDevel.Debug);
        }
    }

    [Fact]
    public void MessageCenter_DeliversToSubscribersOfTheKeyUntilUnsubscribed()
    {
        var key = "Test_" + Guid.NewGuid().ToString("N");
        var received = new List<(object? Sender, MessageEventArgs Args)>();
        EventHandler<MessageEventArgs> handler = (s, e) => received.Add((s, e));

        MessageCenter.Instance.Subscribe(key, handler);
        var subscription = MessageCenter.Instance.Subscribe(key, (s, e) => received.Add((null, e)));
        MessageCenter.Instance.Publish(this, new MessageEventArgs(key, "new", "old"));
        MessageCenter.Instance.Publish(this, new MessageEventArgs("Other_" + key, 1));

        // Each of the two handlers got the one message for the key. The Other_ key reached
        // neither.
        Assert.Equal(2, received.Count);
        Assert.Same(this, received[0].Sender);
        Assert.Equal("new", received[0].Args.Data);
        Assert.Equal("old", received[0].Args.OldData);

        MessageCenter.Instance.Unsubscribe(key, handler);
        // Both ways of removing a handler are covered: Unsubscribe by delegate, and disposing the
        // token that Subscribe returned.
        subscription.Dispose();
        MessageCenter.Instance.Publish(this, new MessageEventArgs(key, "late"));
        Assert.Equal(2, received.Count);
    }
}
