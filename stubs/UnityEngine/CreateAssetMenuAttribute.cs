// Stand-in for UnityEngine's CreateAssetMenuAttribute: the editor menu entry of a ScriptableObject type.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : System.Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}
