// Stand-in for TMPro's TMP_SpriteAsset: the named sprites that <sprite name=...> tags refer to.
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_SpriteAsset : TMP_Asset
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; } = new List<TMP_SpriteCharacter>();
    }
}
