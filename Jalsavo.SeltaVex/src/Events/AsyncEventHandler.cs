namespace Jalsavo.SeltaVex.Events;

/// <summary>
/// Event handler whose work is awaited by the raiser.
/// </summary>
public delegate Task AsyncEventHandler(object? sender, EventArgs e);

public static class AsyncEventHandlerExtensions
{
    /// <summary>
    /// Raises the event and awaits every subscribed handler in turn, in subscription order.
    /// </summary>
    public static async Task InvokeAsync(this AsyncEventHandler handler, object? sender, EventArgs? e = null)
    {
        foreach (var subscriber in handler.GetInvocationList().Cast<AsyncEventHandler>())
            await subscriber(sender, e ?? EventArgs.Empty);
    }
}
