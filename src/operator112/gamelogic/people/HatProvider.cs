/*
 * Asset base type that maps a HatType to a hat sprite for team members.
 */
using com.drarezo.operator112.gamelogic.people;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    public abstract class HatProvider : ScriptableObject
    {
        public abstract Sprite GetHat(HatType type);
    }
}
