// Marker for the namespace UnityEngine.Assertions, which src imports but uses nothing from.
namespace UnityEngine.Assertions
{
    internal static class Placeholder
    {
    }
}
