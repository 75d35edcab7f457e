/*
 * Asset of shared colours and sprites for showing units: type colours, bar colours, path, score
 * and work colours, and on-site icons. The static lookups take the asset as an argument, and
 * GetSpriteForTeamMember picks an icon by the member's runtime class.
 */
using UnityEngine;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;

namespace com.drarezo.operator112.UI.ingame
{

    [CreateAssetMenuAttribute(fileName = "UnitColors", menuName = "ScriptableObjects/UnitColors")]
    public class UnitColors : ScriptableObject
    {
        [Header("Unit Colors")]
        public Color medicalColor;
        public Color policeColor;
        public Color fireColor;
        public Color armyColor;

        /// <summary>
        /// Read by UnitBar when it colours seat and water cells.
        /// </summary>
        [Header("Unit Bar Colors")]
        public Color seatsBarColor;
        public Color waterBarColor;

        [Header("Work Colors")]
        public Color workColor;

        [Header("Scene Colors")]
        public Color pointsPositiveColor;
        public Color pointsNegativeColor;

        [Header("Paths Colors")]
        public Color standardInnerPathColor;
        public Color standardOuterPathColor;

        public Color selectedInnerPathColor;
        public Color selectedOuterPathColor;

        [Header("Onsite icons")]
        public Sprite fireman;
        public Sprite fireSergeant;
        public Sprite medic;
        public Sprite medicDoctor;
        public Sprite police;
        public Sprite policeSergeant;
        public Sprite policeDog;
        public Sprite policeRobot;
        public Sprite army;

        [Header("Disabled unit icons")]
        public Sprite def;
        public Sprite weather;

        /// <summary>
        /// Only the four service types have colours; any other type, such as NONE, comes back
        /// magenta.
        /// </summary>
        public static Color GetColor(UnitColors unitColors, ManagementObject.ObjectType type)
        {
            switch (type)
            {
                case ManagementObject.ObjectType.POLICE:
                    return unitColors.policeColor;
                case ManagementObject.ObjectType.FIRE:
                    return unitColors.fireColor;
                case ManagementObject.ObjectType.MEDICAL:
                    return unitColors.medicalColor;
                case ManagementObject.ObjectType.ARMY:
                    return unitColors.armyColor;
            }

            return Color.magenta;
        }

        public static Color GetWorkColor(UnitColors unitColors)
        {
            return unitColors.workColor;
        }

        public Sprite GetSpriteForTeamMember(TeamMember member)
        {
            // Each subclass check sits inside its base class branch, so the sergeant, doctor and
            // police sergeant icons are reached only for members that also pass the outer test.
            if (member is Fireman)
            {
                if (member is FireSergeant) return fireSergeant;

                return fireman;
            }
            else if (member is Medic)
            {
                if (member is Doctor) return medicDoctor;

                return medic;
            }
            else if (member is Policeman)
            {
                if (member is PoliceSergeant) return policeSergeant;

                return police;
            }
            else if(member is Dog)
            {
                return policeDog;
            }
            else if(member is DefuseRobot)
            {
                return policeRobot;
            }
            else if(member is Soldier)
            {
                return army;
            }

            // Any member class not listed above falls back to the plain police icon.
            return police;
        }
    }
}
