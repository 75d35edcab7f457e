/*
 * One credits entry: a name, a localization key suffix for the role, and a portrait.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.credits
{
    [Serializable]
    public class CreditPerson
    {
        public string personName;

        public string positionKey;

        public Sprite portraitsSprite;
    }
}
