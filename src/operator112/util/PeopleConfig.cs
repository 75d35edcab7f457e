/*
 * Holds appearance chances written as a percentage over 100, so femaleChance is 0.33 and oldChance
 * is 0.5.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class PeopleConfig
    {
        public float femaleChance = 33.0f / 100.0f;
        public float childChance = 10.0f / 100.0f;
        public float teenChance = 30.0f / 100.0f;
        public float oldChance = 50.0f / 100.0f;
        public float hatChance = 15.0f / 100.0f;
    }
}
