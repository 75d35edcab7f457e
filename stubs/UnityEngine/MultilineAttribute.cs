// Stand-in for UnityEngine's MultilineAttribute: a multi-line inspector field for a string.
namespace UnityEngine
{
    public sealed class MultilineAttribute : PropertyAttribute
    {
        public MultilineAttribute()
        {
        }
    }
}
