/*
 * An amount of work that can be reduced by a given amount and read back.
 */
using com.drarezo.operator112.gamelogic.dispatchers;

namespace com.drarezo.operator112.gamelogic.incidents {
    public interface IWork {
        float ReduceWork(float amount);
        float GetWorkAmount();
    }
}
