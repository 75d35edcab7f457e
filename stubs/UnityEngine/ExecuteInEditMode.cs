// Stand-in for UnityEngine's ExecuteInEditMode attribute: editor-only, no effect in a player.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class ExecuteInEditMode : System.Attribute
    {
    }
}
