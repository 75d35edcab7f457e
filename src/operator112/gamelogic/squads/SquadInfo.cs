/*
 * Classifies members, member objects, vehicle types and squads by service type, each check
 * comparing an ObjectType with one fixed value through CompareType. Squad checks read Squad.Type,
 * which is NONE when the squad has no vehicle, so all of them are false then. CanArrest is the one
 * check that accepts two types, police or army, and the VehicleType overloads for medical and
 * police are private.
 */
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.squads
{
    public static class SquadInfo
    {
        public static bool IsMedical(PersonResource member)
        {
            return CompareType(member.type, ManagementObject.ObjectType.MEDICAL);
        }

        /// <summary>
        /// Object overloads pass the object's member on to the PersonResource check.
        /// </summary>
        public static bool IsMedical(TeamMemberObject teamMemberObject)
        {
            return IsMedical(teamMemberObject.member);
        }

        public static bool IsPolice(PersonResource member)
        {
            return CompareType(member.type, ManagementObject.ObjectType.POLICE);
        }

        public static bool IsPolice(TeamMemberObject teamMemberObject)
        {
            return IsPolice(teamMemberObject.member);
        }

        public static bool IsFire(PersonResource member)
        {
            return CompareType(member.type, ManagementObject.ObjectType.FIRE);
        }

        public static bool IsFire(TeamMemberObject teamMemberObject)
        {
            return IsFire(teamMemberObject.member);
        }

        static bool CompareType(ManagementObject.ObjectType type, ManagementObject.ObjectType desiredType)
        {
            return type.Equals(desiredType);
        }

        static bool IsMedical(VehicleType vehicle)
        {
            return CompareType(vehicle.Type, ManagementObject.ObjectType.MEDICAL);
        }

        static bool IsPolice(VehicleType vehicle)
        {
            return CompareType(vehicle.Type, ManagementObject.ObjectType.POLICE);
        }

        public static bool IsFire(VehicleType vehicle)
        {
            return CompareType(vehicle.Type, ManagementObject.ObjectType.FIRE);
        }

        public static bool IsMedical(Squad squad)
        {
            return CompareType(squad.Type, ManagementObject.ObjectType.MEDICAL);
        }

        public static bool IsPolice(Squad squad)
        {
            return CompareType(squad.Type, ManagementObject.ObjectType.POLICE);
        }

        public static bool IsFire(Squad squad)
        {
            return CompareType(squad.Type, ManagementObject.ObjectType.FIRE);
        }

        /// <summary>
        /// Army squads pass here, so Squad lets them carry suspects and deliver to prison, although
        /// IsPolice is false for them.
        /// </summary>
        public static bool CanArrest(Squad squad)
        {
            return CompareType(squad.Type, ManagementObject.ObjectType.POLICE) ||
                   CompareType(squad.Type, ManagementObject.ObjectType.ARMY);
        }
    }
}
