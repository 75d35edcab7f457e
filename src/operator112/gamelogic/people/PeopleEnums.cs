/*
 * Groups the people enums, each with NONE at 0, plus helpers that pick a random value other than
 * NONE.
 */
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    public class PeopleEnums
    {
        public enum Race
        {
            NONE,
            AFAM,
            ASIAN,
            WHITE,
        }

        public enum Sex
        {
            NONE,
            FEMALE,
            MALE,
        }

        public enum Age
        {
            NONE,
            ADULT,
            CHILD,
            OLD,
            TEEN,
        }

        public enum CustomPersonDetails
        {
            NONE,
            DAUGHTER,
            WIFE
        }


        public static Race RandomRace()
        {
            System.Array values = System.Enum.GetValues(typeof(Race));
            // Scales Random.value over the values after NONE and truncates: for Race's four
            // values, 0.5 * 3 + 1 = 2.5 becomes 2, which is ASIAN. This relies on the values being
            // consecutive from 0.
            return (Race)(int)(Random.value * (values.Length - 1) + 1);
        }

        public static Age RandomAge()
        {
            System.Array values = System.Enum.GetValues(typeof(Age));
            return (Age)(int)(Random.value * (values.Length - 1) + 1);
        }

        public static Sex RandomSex()
        {
            System.Array values = System.Enum.GetValues(typeof(Sex));
            return (Sex)(int)(Random.value * (values.Length - 1) + 1);
        }
    }
}
