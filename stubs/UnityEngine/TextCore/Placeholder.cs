// Marker for the namespace UnityEngine.TextCore, which src imports but uses nothing from.
namespace UnityEngine.TextCore
{
    internal static class Placeholder
    {
    }
}
