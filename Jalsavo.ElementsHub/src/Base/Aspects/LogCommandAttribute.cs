/*
 * Declares an attribute that adds nothing to the LogAttribute it derives from.
 */
namespace Jalsavo.ElementsHub.Base.Aspects;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method
    | AttributeTargets.Module | AttributeTargets.Assembly)]
class LogCommandAttribute : LogAttribute
{
}
