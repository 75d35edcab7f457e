// Stand-in for UnityEngine's ExecuteAlways attribute: editor-only, no effect in a player.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class ExecuteAlways : System.Attribute
    {
    }
}
