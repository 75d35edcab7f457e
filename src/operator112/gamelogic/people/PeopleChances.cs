/*
 * Holds probabilities for race, sex, age group and hats. White and Afam are cumulative thresholds
 * rather than separate shares. The other values come from the dev config when not given, and Hat
 * always does. CreatePeopleChances derives the race thresholds from district percentages.
 */
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    public class PeopleChances
    {
        public PeopleChances(float? white = null, float? afam = null, float? female = null, float? child = null, float? old = null, float? teen = null)
        {
            White = !white.HasValue ? 0.33f : white.Value;
            Afam = !afam.HasValue ? 0.66f : afam.Value;
            Female = !female.HasValue ? Config.instance.devConfig.game.peoples.femaleChance : female.Value;
            Child = !child.HasValue ? Config.instance.devConfig.game.peoples.childChance : child.Value;
            Teen = !teen.HasValue ? Config.instance.devConfig.game.peoples.teenChance : teen.Value;
            Old = !old.HasValue ? Config.instance.devConfig.game.peoples.oldChance : old.Value;
            Hat = Config.instance.devConfig.game.peoples.hatChance;
        }

        public float White { get; private set; }
        public float Afam { get; private set; }
        public float Female { get; private set; }
        public float Child { get; private set; }
        public float Old { get; private set; }
        public float Teen { get; private set; }
        public float Hat { get; private set; }

        public static PeopleChances CreatePeopleChances(webservices.DistrictBounds[] districts)
        {
            float white = 0f;
            float afam = 0f;

            for (int i = 0; i < districts.Length; i++)
            {
                white += districts[i].races.white;
                afam += districts[i].races.afam;
            }

            // Averages the percentages and stacks Afam on White: districts with white 60 and 40
            // and afam 20 and 30 give White 0.5 and Afam 0.25 + 0.5 = 0.75. An empty array gives
            // NaN from 0/0.
            white = (white / districts.Length) / 100f;
            afam = ((afam / districts.Length) / 100f) + white;

            return new PeopleChances(white: white, afam: afam);
        }

        /// <summary>
        /// Built during type initialization, so Config.instance must be ready when PeopleChances is
        /// first used.
        /// </summary>
        public static PeopleChances DEFAULT = new PeopleChances();
    }
}
