// Marker for the namespace UnityEngine.TextCore.LowLevel, which src imports but uses nothing from.
namespace UnityEngine.TextCore.LowLevel
{
    internal static class Placeholder
    {
    }
}
