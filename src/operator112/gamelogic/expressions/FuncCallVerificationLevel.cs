/*
 * Strictness levels for verifying function calls, valued 0 for NONE up to 3 for THROW.
 */
namespace com.drarezo.operator112.gamelogic.expressions {
	public enum FuncCallVerificationLevel {
		NONE,
		WARN,
		ERROR,
		THROW
	}
}
