// Stand-in for TMPro's TMP_SpriteCharacter: one named sprite of a sprite asset.
namespace TMPro
{
    public class TMP_SpriteCharacter
    {
        public string name { get; set; }
    }
}
