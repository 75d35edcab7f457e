/*
 * Builds squads together with their vehicle and members. Reinforcements get a numbered localized
 * name from reinforcementCount, and predefined squads get an id generated from the level data;
 * both then go through CreateSquad. CreateSquad links the vehicle to the squad before assigning
 * members, which are either made new from the predefined list or taken from a supplied list.
 * RandomizeSquad fills every member seat of a vehicle type with members suited to its service
 * type, and ResetCounter starts the reinforcement numbering again.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.people;
using LocalizationEditor;
using com.drarezo.operator112.gamelogic.teammembers;

namespace com.drarezo.operator112.gamelogic.squads
{
    public class SquadFactory
    {
        /// <summary>
        /// Incremented before use, so after construction or ResetCounter the first reinforcement is
        /// numbered 1 and the second 2.
        /// </summary>
        public int reinforcementCount = 0;

        public SquadFactory()
        {
        }

        public Squad CreateReinforcement(PredefinedSquad predefinedSquad, List<TeamMember> teamMembers = null, bool isReinforcement = true)
        {
            // The formatted name is passed as the id with the reinforcement flag, so it becomes
            // Name unchanged; isReinforcement only sets the reinforcements field.
            var squad = new Squad(LEManager.GetFormat("text.descriptions.ReinforcementDefaultName", ++reinforcementCount), true) { vehicle = new VehicleInstance(predefinedSquad.vehicleType), reinforcements = isReinforcement };
            return CreateSquad(squad, predefinedSquad, teamMembers);
        }

        public Squad CreateFromPredefined(PredefinedSquad predefinedSquad)
        {
            // Not built as a reinforcement, so Name is the generated id placed into the localized
            // SquadSpecial text.
            var squad = new Squad(LevelDataHelper.GenerateSquadId(LevelDataHelper.GetLevelData())) { vehicle = new VehicleInstance(predefinedSquad.vehicleType) };
            return CreateSquad(squad, predefinedSquad);
        }

        public Squad CreateSquad(Squad squad, PredefinedSquad predefinedSquad, List<TeamMember> teamMembers = null)
        {
            squad.vehicle.AssignSquad(squad);
            // When a member list is given, predefinedSquad.members is ignored and those members
            // are assigned as they are, with no gear added.
            if(teamMembers == null)
            {
                foreach (var predefinedSquadMember in predefinedSquad.members)
                {
                    // Each predefined entry yields one new member of its type, with gear only if
                    // the entry names one.
                    RandomizeTeamMember(predefinedSquadMember.memberType, predefinedSquadMember.gearType).AssignSquad(squad);
                }
            }
            else
            {
                foreach (var teamMember in teamMembers)
                {
                    teamMember.AssignSquad(squad);
                }
            }
            
            return squad;
        }

        public Squad RandomizeSquad(VehicleType vehicleType, string squadId)
        {
            // Flagged as reinforcements, yet named like a regular squad because the constructor's
            // reinforcement argument stays false.
            var squad = new Squad(squadId) { vehicle = new VehicleInstance(vehicleType.Id), reinforcements = true };
            squad.vehicle.AssignSquad(squad);
            // One member per member seat: a type with 4 seats gets 4 members.
            for (var i = 0; i < vehicleType.TeammembersSeats; i++)
            {
                RandomizeTeamMember(vehicleType.Type).AssignSquad(squad); 
            }
            return squad;
        }

        public TeamMember RandomizeTeamMember(ManagementObject.ObjectType objectType)
        {
            TeamMember result;
            // Only FIRE and MEDICAL map to their own member class; POLICE, ARMY and any other type
            // get a Policeman.
            switch (objectType)
            {
                case ManagementObject.ObjectType.FIRE:
                    result = new teammembers.Fireman();
                    break;
                case ManagementObject.ObjectType.MEDICAL:
                    result = new teammembers.Medic();
                    break;
                default: 
                    result = new teammembers.Policeman();
                    break;
            }

            result.InitNew(new PersonDetails.Builder());
            return result;
        }

        public TeamMember RandomizeTeamMember(MemberType memberType, string gear = null)
        {
            TeamMember result;
            switch (memberType)
            {
                case MemberType.FIREMAN:
                    result = new teammembers.Fireman();
                    break;
                case MemberType.MEDIC:
                    result = new teammembers.Medic();
                    break;
                case MemberType.POLICE_SERGEANT:
                    result = new teammembers.PoliceSergeant();
                    break;
                case MemberType.FIRE_SERGEANT:
                    result = new teammembers.FireSergeant();
                    break;
                case MemberType.DOCTOR:
                    result = new teammembers.Doctor();
                    break;
                case MemberType.DOG:
                    result = new teammembers.Dog();
                    break;
                case MemberType.ARMY:
                    result = new teammembers.Soldier();
                    break;
                case MemberType.ROBOT:
                    result = new teammembers.DefuseRobot();
                    break;
                case MemberType.POLICEMAN:
                default:
                    result = new teammembers.Policeman();
                    break;
            }
            // New personal details come from a fresh builder before any gear is attached; null or
            // empty gear leaves the member without gear.
            result.InitNew(new PersonDetails.Builder());
            if (!string.IsNullOrEmpty(gear))
            {
                result.AssignGear(new GearInstance(gear));
            }
            return result;
        }

        public void ResetCounter()
        {
            reinforcementCount = 0;
        }
    }
}
