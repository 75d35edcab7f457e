/*
 * Two ways to force a finish: solve all or ignore all.
 */
namespace com.drarezo.operator112.managers {
	public enum ForceFinishType {
		SOLVE_ALL,
		IGNORE_ALL
	}
}
