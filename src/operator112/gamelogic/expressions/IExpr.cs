/*
 * An expression that reports its return type, evaluates, and verifies itself against an untyped
 * context.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions {
	public interface IExpr {
		Type getReturnType(object context);
		object eval(object context);
		void verify(object context);
	}
}
