/*
 * An operator call that can fill in its possible outcome.
 */
namespace com.drarezo.operator112.gamelogic.scenarios.Events {
    public interface IOperatorCall {
        void FillPossibleOutcome();
    }
}
