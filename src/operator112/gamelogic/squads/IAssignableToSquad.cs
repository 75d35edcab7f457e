/*
 * Anything that can be assigned to a Squad.
 */
namespace com.drarezo.operator112.gamelogic.squads {
    public interface IAssignableToSquad {
        void AssignSquad(Squad squad);
    }
}
