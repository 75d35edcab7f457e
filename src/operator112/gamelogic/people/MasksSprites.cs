/*
 * Asset holding mask sprites grouped by wearer and resolving mask names. GetMaskName decides
 * whether a person wears a mask and, if so, draws a random one from the fitting group and returns
 * its name. GetMaskFromName later turns a stored name back into a sprite.
 */
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.people
{
    [CreateAssetMenu(fileName = "Masks", menuName = "ScriptableObjects/MaskSprites")]
    public class MasksSprites : ScriptableObject
    {
        public const string NO_MASK = "none";
        public const string ANY_MASK = "any";

        [SerializeField] public Sprite[] teamMemberMasks;
        [SerializeField] public Sprite[] civilMasks;
        [SerializeField] public Sprite[] childMasks;
        [SerializeField] public Sprite[] maskNoDLC;


        /// <summary>
        /// Checks run in order. An explicit NO_MASK, or an empty mask name with no hat, means no
        /// mask. Otherwise children draw from childMasks, civil or hatless wearers from civilMasks,
        /// and everyone else from teamMemberMasks. Any other non-empty stored name only triggers a
        /// new random draw.
        /// </summary>
        public string GetMaskName(PersonDetails person, out Sprite sprite)
        {
            if (person.maskName != null && person.maskName == NO_MASK)
            {
                sprite = null;
                return NO_MASK;
            }

            if (string.IsNullOrEmpty(person.maskName) && person.hatType == HatType.NONE)
            {
                sprite = null;
                return NO_MASK;
            }

            if (person.appearance.Age == PeopleEnums.Age.CHILD)
            {
                sprite = childMasks.RandomElement();
                return sprite.name;
            }

            if (person.hatType == HatType.CIVIL || person.hatType == HatType.NONE)
            {
                sprite = civilMasks.RandomElement();
                return sprite.name;
            }
            else
            {
                sprite = teamMemberMasks.RandomElement();
                return sprite.name;
            }
        }

        /// <summary>
        /// Searches maskNoDLC (which may be null), then team member, civil and child masks,
        /// returning the first sprite with the exact name; returns null for NO_MASK or an unknown
        /// name.
        /// </summary>
        public Sprite GetMaskFromName(string name)
        {
            if (name == NO_MASK)
                return null;

            if (maskNoDLC != null)
            {
                foreach (var sprite in maskNoDLC)
                {
                    if (sprite.name == name)
                        return sprite;
                }
            }

            foreach (var sprite in teamMemberMasks)
            {
                if (sprite.name == name)
                    return sprite;
            }

            foreach (var sprite in civilMasks)
            {
                if (sprite.name == name)
                    return sprite;
            }

            foreach (var sprite in childMasks)
            {
                if (sprite.name == name)
                    return sprite;
            }

            return null;
        }
    }
}
