using Jalsavo.SeltaVex.Events;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class AsyncEventHandlerTests
{
    [Fact]
    public async Task InvokeAsync_AwaitsEverySubscriberInTurn()
    {
        var finished = new List<string>();
        AsyncEventHandler handler = async (_, _) =>
        {
            await Task.Delay(100);
            lock (finished) finished.Add("first");
        };
        handler += async (sender, _) =>
        {
            await Task.Delay(10);
            lock (finished) finished.Add(sender == this ? "second" : "wrong sender");
        };

        await handler.InvokeAsync(this);

        Assert.Equal(["first", "second"], finished);
    }
}
