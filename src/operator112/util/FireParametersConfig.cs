/*
 * Holds fire and water tuning values as plain fields with defaults. Nothing here computes
 * anything, and the debugFireValues flag is on by default.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.util
{
    [Serializable]

    public class FireParametersConfig
    {
        public float fireReduction = 2;
        public float gridFireReduction = 10;
        public float waterPerFireReduction = 0.005f;
        public float waterPerFireGridReduction = 0.005f;
        public float waterRefillAmount = 0.5f;
        public float secureTileInitEnergyIncrease = 5;
        public float secureTileInitEnergyLimit = 25;
        public float noWaterPenalty = 0.4f;
        public float burnDamage = 2.5f;
        public bool debugFireValues = true;
        /// <summary>
        /// Label caps: 1000 for the fire size and 2500 for the tooltip.
        /// </summary>
        public float maxFireSizeLabel = 1000f;
        public float maxFireTooltipLabel = 2500f;
    }
}
