// Stand-in for UnityEngine's RuntimeAnimatorController: an asset reference with no state machines; a host may give it what its clips do to the children of the animated object.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, string> shownWhile = new Dictionary<string, string>();

        // The child at that path is active while the bool parameter is set, as the clips' active curve leaves it.
        public void ShowWhile(string parameter, string path) => shownWhile[path] = parameter;
    }
}
