/*
 * Expression status with a single member, ERROR, which is also the default value.
 */
namespace com.drarezo.operator112.gamelogic.expressions {
	public enum ExpressionStatus {
		ERROR,
	}
}
