// Stand-in for UnityEngine's SerializeField attribute: marks a non-public field that Unity (and JsonUtility) serializes.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }
}
