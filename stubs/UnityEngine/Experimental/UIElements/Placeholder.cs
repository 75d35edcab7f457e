// Marker for the namespace UnityEngine.Experimental.UIElements, which src imports but uses nothing from.
namespace UnityEngine.Experimental.UIElements
{
    internal static class Placeholder
    {
    }
}
