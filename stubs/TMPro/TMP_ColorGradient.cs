// Stand-in for TMPro's TMP_ColorGradient: a colour gradient preset asset.
using UnityEngine;

namespace TMPro
{
    public class TMP_ColorGradient : ScriptableObject
    {
    }
}
