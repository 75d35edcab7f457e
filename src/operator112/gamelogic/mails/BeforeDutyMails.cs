/*
 * Before a duty, queues a mail when more than one squad with a vehicle is manned by a single
 * member while its vehicle has more than two team-member seats.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.utilities.extensions;

namespace com.drarezo.operator112.gamelogic.mails
{
    public class BeforeDutyMails
    {

        public static void CheckMails(LevelData levelData)
        {
            EmptyUnits(levelData);
        }

        public static void EmptyUnits(LevelData levelData)
        {
            // Squads without a vehicle are dropped first, so VehicleType is non-null in the second
            // filter. At least two such squads are needed; one alone is not enough.
            if (levelData.squads.Where(s => s.VehicleType != null).Where(s => s.members.Count == 1 && s.VehicleType.TeammembersSeats > 2).Count() > 1)
            {
                LevelDataHelper.AddMail(Mails.EmptyUnits(levelData));
            }
        }
    }
}
