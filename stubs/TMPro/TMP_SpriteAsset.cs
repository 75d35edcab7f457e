// Stand-in for TMPro's TMP_SpriteAsset: the named sprites that <sprite name=...> tags refer to.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; } = new List<TMP_SpriteCharacter>();
    }
}
