// Stand-in for TMPro's TextMeshProUGUI: a TMP text on a canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
