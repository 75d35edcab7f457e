// Stand-in for TMPro's TMP_SelectionCaret: the caret graphic of an input field (nothing is drawn).
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SelectionCaret : MaskableGraphic
    {
    }
}
