// Stand-in for TMPro's TextMeshPro: a TMP text in the world, where font size 10 is one unit.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        internal override float UnitScale => 0.1f;
    }
}
