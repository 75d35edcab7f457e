/*
 * Contract that the objective code relies on: an Id for text keys, a mutable completion state,
 * duty counts used to work out remaining duties, visibility and progress-bar flags, and the calls
 * that measure progress and resolve the objective.
 */
using Assets.Scripts.General;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.utilities;
using com.drarezo.utilities.workshop.mods;

namespace com.drarezo.operator112.gamelogic.objectives {
    public interface IGameObjective {
        string Id {
            get;
        }

        ObjectiveCompletionState CompletionState {
            get;
            set;
        }

        int DutiesToComplete {
            get;
        }

        int StartedOnDutyNumber {
            get;
        }

        bool IsHidden {
            get;
        }

        bool HasProgressBar {
            get;
        }

        float CalculateProgress(bool uiProgress);
        void CheckSuccess();
        void Fail();
        void Complete();
    }
}
