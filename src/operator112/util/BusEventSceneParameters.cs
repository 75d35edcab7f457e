/*
 * Carries per-scene values for the bus event. None of its fields has an initializer, so a new
 * instance starts with nulls and zeros.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class BusEventSceneParameters
    {
        public string injuredConversationId;
        public int minAmountOfInjured;
        public int maxAmountOfInjured;

        public string[] onSiteBackgroundElementsIdToDeactivate;
        public int techAmount;
    }
}
