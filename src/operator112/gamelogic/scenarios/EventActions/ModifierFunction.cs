/*
 * Delegate that combines an original float with a modifier to produce a new float.
 */
namespace com.drarezo.operator112.gamelogic.scenarios.EventActions {
    public delegate float ModifierFunction(float original, float modifier);
}
