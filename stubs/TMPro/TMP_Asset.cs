// Stand-in for TMPro's TMP_Asset: base of TMP's font and sprite assets.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
    }
}
