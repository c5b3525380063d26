/*
 * Contract for binding key combinations to async handlers, dispatching key presses and listing the
 * bindings.
 */
namespace Jalsavo.ElementsHub.Business.Core.Hotkeys;

public interface IHotkeyService
{
    void RegisterHotkey(ConsoleKey key, ConsoleModifiers modifiers, Func<Task> handler, string description = "");
    bool TryHandle(ConsoleKeyInfo keyInfo);
    IReadOnlyList<string> GetRegisteredHotkeys();
}
