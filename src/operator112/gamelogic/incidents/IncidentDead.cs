/*
 * Defines a dead-person incident element that players work on until its random work amount, set on
 * creation, reaches zero, and that grants a configured experience gain.
 */
using UnityEngine;
using System;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class IncidentDead : IncidentPerson, IWork
    {
        public float workAmount;

        public IncidentDead()
        {
            // Unity's integer Range excludes the upper bound, so the amount is a whole number from
            // 15 to 29.
            workAmount = UnityEngine.Random.Range(15, 30);
        }

        public float ReduceWork(float amount)
        {
            // Clamped at zero, so overshooting work, such as 10 against 4 remaining, leaves 0.
            workAmount = Math.Max(0.0f, workAmount - amount);
            return this.workAmount;
        }

        public float GetWorkAmount()
        {
            return this.workAmount;
        }

        public override float GetExperienceGain()
        {
            return Singleton<Config>.instance.devConfig.game.deadExpGain;
        }
    }
}
