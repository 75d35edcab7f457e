/*
 * Serializable entry linking a country id to a hat provider.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    [Serializable]
    public class HatsProviders
    {
        public string id;
        public HatProvider hatScriptableObject;
    }
}
