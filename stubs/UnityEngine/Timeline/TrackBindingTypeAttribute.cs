// Stand-in for UnityEngine.Timeline's TrackBindingTypeAttribute: the type of object a track binds to.
namespace UnityEngine.Timeline
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true)]
    public class TrackBindingTypeAttribute : System.Attribute
    {
        public readonly System.Type type;

        public TrackBindingTypeAttribute(System.Type type) { this.type = type; }
    }
}
