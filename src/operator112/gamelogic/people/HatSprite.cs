/*
 * Plain value pairing a hat type with its sprite.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    public struct HatSprite
    {
        public HatType hatType;
        public Sprite sprite;

        public HatSprite(HatType hatType, Sprite sprite)
        {
            this.hatType = hatType;
            this.sprite = sprite;
        }
    }
}
