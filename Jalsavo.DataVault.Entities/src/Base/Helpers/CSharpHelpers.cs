/*
 * Touch calls GetType on any instance, so a null receiver throws.
 */
namespace Jalsavo.DataVault.Entities.Base.Helpers
{
    public static class CSharpHelpers
    {
        public static void Touch(this object instance) { instance.GetType(); }
    }
}
