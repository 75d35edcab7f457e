// Marker for the namespace UnityEngine.AI, which src imports but uses nothing from.
namespace UnityEngine.AI
{
    internal static class Placeholder
    {
    }
}
