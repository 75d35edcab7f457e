// Stand-in for UnityEngine's PropertyAttribute: base of the inspector attributes on fields.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : System.Attribute
    {
        protected PropertyAttribute()
        {
        }
    }
}
