using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;

namespace Brireria.Tests.Device;

/// <summary>
/// The subscription book of the WebSocket channel: WebSocketManager subscribes a topic on the
/// terminal for its first handler and unsubscribes the pairs the router reports as released.
/// Delivery itself goes through the WPF dispatcher, which does not load here.
/// </summary>
public class WebSocketRouterTests
{
    [Fact]
    public void ATopicIsReleasedOnlyWithItsLastHandlerForTheDevice()
    {
        var router = new WebSocketMessageRouter();
        WebSocketMessageRouter.MessageHandler none = (_, _, _) => { };
        router.RegisterHandler(MessageTopic.play_event, "A", none, "list");
        router.RegisterHandler(MessageTopic.play_event, "A", none, "list");
        router.RegisterHandler(MessageTopic.play_event, "A", none, "monitor");
        router.RegisterHandler(MessageTopic.play_event, "B", none, "list");
        router.RegisterHandler(MessageTopic.device_net, "A", none);
        Assert.Equal(2, router.GetHandlerCountForSnAndTopic(MessageTopic.play_event, "A"));

        Assert.Empty(router.UnregisterHandler(MessageTopic.play_event, "A", "list"));
        Assert.Equal([("A", "play_event")], router.UnregisterHandler(MessageTopic.play_event, "A", "monitor"));
        Assert.Empty(router.UnregisterHandler(MessageTopic.play_event, "A", "monitor"));
        Assert.Equal([("B", "play_event")], router.UnregisterHandler(MessageTopic.play_event, null!, "list"));
        Assert.Equal(["device_net"], router.GetTopicsBySn("A"));
        Assert.Equal([("A", "device_net")], router.UnregisterHandler(MessageTopic.device_net, "A", null!));
        Assert.Empty(router.GetTopics());
    }
}
