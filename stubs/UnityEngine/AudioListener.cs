// Stand-in for UnityEngine's AudioListener: nothing is heard; only the component exists.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
