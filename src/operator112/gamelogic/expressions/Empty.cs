/*
 * Placeholder expression that evaluates to null, reports no return type and always passes
 * verification; ExprList skips such nodes when evaluating and typing.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class Empty : IExpr
    {
        public Empty()
        {
        }

        public object eval(object context)
        {
            return null;
        }

        public Type getReturnType(object context)
        {
            return null;
        }

        public void verify(object context)
        {
        }
    }
}
