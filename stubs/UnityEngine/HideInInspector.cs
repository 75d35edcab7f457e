// Stand-in for UnityEngine's HideInInspector attribute: the field is serialized but not shown.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class HideInInspector : System.Attribute
    {
    }
}
