/*
 * Abstract strategy; ManagementState calls InitializeManagement once the management scene is
 * ready.
 */
namespace com.drarezo.operator112.gameStates.startGame
{
    public abstract class StartGameStrategy
    {
        public abstract void InitializeManagement();
    }
}
