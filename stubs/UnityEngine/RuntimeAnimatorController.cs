// Stand-in for UnityEngine's RuntimeAnimatorController: an asset reference; there are no state machines here.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }
}
