namespace com.drarezo.operator112.gameStates
{
    /// <summary>
    /// A state in GameStateManager; OnStateExit of the old state runs before OnStateEnter of the
    /// new one.
    /// </summary>
    public abstract class GameState
    {
        protected GameState() { }

        //is called when the state is entered
        public virtual void OnStateEnter() { }
        //is called before the next state is entered
        public virtual void OnStateExit() { }
    }
}
