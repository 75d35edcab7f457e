/*
 * Screen placements for a tutorial panel; NONE is the default zero value.
 */
namespace com.drarezo.operator112.tutorials {
	public enum TutorialPanelScreenPositions {
		NONE,
		LEFT,
		TOP_LEFT,
		RIGHT,
		DOWN,
		UP,
		MIDDLE,
		CALL
	}
}
